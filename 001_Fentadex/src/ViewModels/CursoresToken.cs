/*
 * Holds one found token: its full text, the part before the caret, and the part after.
 */
namespace Fentadex.ViewModels
{
  public class CursoresToken
  {
    public string Value { get; set; }

    public string Prefix { get; set; }

    public string Suffix { get; set; }

    public override string ToString()
    {
      return this.Value;
    }
  }  
}
