/*
 * IDocument over a fixed, non-null string with value equality: two StringDocuments are equal when
 * their content strings match ordinally, so a hash set keeps only one of them.
 */
using System;

namespace Fentadex.Services.Text
{
  public class StringDocument : IDocument, IEquatable<IDocument>
  {
    private readonly string content;

    public StringDocument(string content)
    {
      if (content == null)
      {
        throw new ArgumentNullException(nameof(content));
      }

      this.content = content;
    }

    public string GetContent()
    {
      return this.content;
    }

    public override bool Equals(object obj)
    {
      IDocument other = obj as IDocument;
      return this.Equals(other);
    }

    public bool Equals(IDocument other)
    {
      if (ReferenceEquals(null, other))
      {
        return false;
      }

      // An IDocument of any other implementation never equals this one, even with the same
      // content.
      StringDocument strongOther = other as StringDocument;
      if (ReferenceEquals(null, strongOther))
      {
        return false;
      }

      if (ReferenceEquals(this, strongOther))
      {
        return true;
      }

      return this.content.Equals(strongOther.content);
    }

    public override int GetHashCode()
    {
      // Hashing the content puts equal documents in the same bucket, as Equals above requires.
      return this.content.GetHashCode();
    }
  }
}
