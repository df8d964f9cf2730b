/*
 * Three-character key, stored lower-cased with invariant rules, so "ABC" and "abc" make equal
 * Trigrams with the same hash; TrigramIndex uses it as its dictionary key.
 */
using System;

namespace Fentadex.Services.Text
{
  public class Trigram : IEquatable<Trigram>
  {
    private readonly string trigram;

    public Trigram(string trigram)
    {
      if (trigram == null)
      {
        throw new ArgumentNullException(nameof(trigram));
      }

      // The length is checked before lower-casing; null throws ArgumentNullException and any
      // length other than three throws ArgumentException.
      if (trigram.Length != TrigramIndex.TrigramLength)
      {
        throw new ArgumentException("A trigram must be only three characters in length.", nameof(trigram));
      }

      this.trigram = trigram.ToLowerInvariant();
    }

    public bool Equals(Trigram other)
    {
      if (ReferenceEquals(null, other))
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return this.trigram.Equals(other.trigram);
    }

    public override bool Equals(object obj)
    {
      Trigram other = obj as Trigram;
      return this.Equals(other);
    }

    public static bool operator ==(Trigram a, Trigram b)
    {
      // Both operators call Equals on the left operand, so that operand must not be null; a null
      // right operand compares as not equal.
      return a.Equals(b);
    }

    public static bool operator !=(Trigram a, Trigram b)
    {
      return !a.Equals(b);
    }

    public override int GetHashCode()
    {
      return this.trigram.GetHashCode();
    }

    public override string ToString()
    {
      return this.trigram;
    }
  }
}
