/*
 * Finds the word-like token around a caret and can replace it. Token splits the text at the caret
 * and matches the last part of the left side (up to maxLength characters) with a regex anchored at
 * the end. It then matches the start of the right side with a regex anchored at the start, and
 * joins the two trimmed pieces. Replace uses the prefix and suffix lengths from Token to cut the
 * token out and insert new text. Slice supports negative indices, counted from the end of the
 * string.
 */
namespace Fentadex.ViewModels
{
  using System.Text.RegularExpressions;

  public class Cursores
  {
    private readonly Regex leftRegex;

    private readonly Regex rightRegex;

    private readonly int maxLength;

    public Cursores(string leftRegex, string rightRegex, int maxLength)
    {
      // Adding "$" forces the left pattern to end at the caret, and "^" forces the right one to
      // start there. The default patterns take one run of non-whitespace characters on each side.
      this.leftRegex = new Regex((leftRegex ?? @"(?:^|\s)(\S+)") + "$");
      this.rightRegex = new Regex("^" + (rightRegex ?? @"(\S*)"));
      // Zero or a negative value selects a window of 128 characters on each side.
      this.maxLength = maxLength > 0 ? maxLength : 128;
    }

    public static Cursores StartsWith(string c)
    {
      // For "@" this builds (?:^|\s)(@[^@\s]*): an "@" at the start of the text or after
      // whitespace, followed by characters that are neither "@" nor whitespace.
      return new Cursores(@"(?:^|\s)(" + c + "[^" + c + @"\s]*)", null, 0);
    }

    public CursoresToken Token(string source, int cursorIndex)
    {
      var left = Cursores.Slice(source, 0, cursorIndex);
      var right = Cursores.Slice(source, cursorIndex);

      // Keeps at most maxLength characters on each side of the caret. The negative start takes the
      // tail of the left side.
      var ls = Cursores.Slice(left, -this.maxLength);
      var rs = Cursores.Slice(right, 0, this.maxLength);

      var leftMatch = this.leftRegex.Match(ls);
      // The match can include the whitespace before the token, so Trim removes it.
      var leftString = (leftMatch.Success ? leftMatch.Value : string.Empty).Trim();

      var rightMatch = this.rightRegex.Match(rs);
      var rightString = (rightMatch.Success ? rightMatch.Value : string.Empty).Trim();

      // For "hi @jo|hn there" the result is Prefix "@jo", Suffix "hn" and Value "@john". With no
      // left match, Value and Suffix are empty.
      return new CursoresToken
               {
                 Value = !string.IsNullOrEmpty(leftString) ? leftString + rightString : string.Empty,
                 Prefix = leftString,
                 Suffix = !string.IsNullOrEmpty(leftString) ? rightString : string.Empty,
               };
    }

    public string Replace(string source, int cursorIndex, string replacement)
    {
      var token = this.Token(source, cursorIndex);

      // An empty token leaves the text unchanged.
      if (token != null && string.IsNullOrEmpty(token.Value))
      {
        return source;
      }

      var left = Cursores.Slice(source, 0, cursorIndex);
      var right = Cursores.Slice(source, cursorIndex);

      // In that example, "hi " + replacement + " there": the left side is cut back by the prefix
      // length and the right side is skipped by the suffix length.
      return Cursores.Slice(left, 0, left.Length - token.Prefix.Length) + replacement + Cursores.Slice(right, token.Suffix.Length);
    }

    public static string Slice(string source, int beginSlice)
    {
      // A negative start counts from the end, so Slice("abcdef", -2) gives "ef". A start still
      // below 0 after this is clamped to 0.
      if (beginSlice < 0)
      {
        beginSlice = beginSlice + source.Length;
      }

      if (beginSlice > source.Length)
      {
        return string.Empty;
      }

      if (beginSlice < 0)
      {
        beginSlice = 0;
      }

      return source.Substring(beginSlice);
    }

    public static string Slice(string source, int beginSlice, int endSlice)
    {
      if (beginSlice < 0)
      {
        beginSlice = beginSlice + source.Length;
      }

      if (beginSlice > source.Length)
      {
        return string.Empty;
      }

      // An end past the length returns everything from the start onward.
      if (endSlice > source.Length)
      {
        return source.Substring(beginSlice);
      }

      // A negative end also counts from the end; if it is still negative afterwards, the result is
      // empty.
      if (endSlice < 0)
      {
        endSlice = endSlice + source.Length;
      }

      if (endSlice < 0)
      {
        return string.Empty;
      }

      return source.Substring(beginSlice, endSlice);
    }
  }
}
