/*
 * Substring search over documents in two passes: a trigram map narrows the candidates, then a
 * plain substring test confirms them. Adding a document records it and files it under every
 * trigram its content yields; removing drops it from the set and from every bucket; clearing
 * empties both. SimpleLookup runs the narrowing pass over all documents and the exact pass over
 * what is left, so only documents whose content contains the query come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fentadex.Services.Text
{
  // trigram index
  public class TrigramIndex
  {
    internal const int TrigramLength = 3;

    /// <summary>
    /// Membership relies on IDocument equality, so two StringDocuments with the same content count
    /// as one document.
    /// </summary>
    private readonly HashSet<IDocument> documents = new HashSet<IDocument>();
    /// <summary>
    /// One bucket of documents for each trigram; removing documents can leave a bucket empty, and
    /// it stays in the map.
    /// </summary>
    private readonly Dictionary<Trigram, HashSet<IDocument>> trigramToDocumentMap = new Dictionary<Trigram, HashSet<IDocument>>();

    public IEnumerable<IDocument> Documents => this.documents;

    public TrigramIndex Add(IDocument document)
    {
      if (document == null)
      {
        throw new ArgumentNullException(nameof(document));
      }

      this.documents.Add(document);

      HashSet<Trigram> trigrams = this.GetTrigrams(document.GetContent());

      foreach (Trigram trigram in trigrams)
      {
        HashSet<IDocument> documents;
        if (!this.trigramToDocumentMap.TryGetValue(trigram, out documents))
        {
          // Creates the bucket the first time any document yields this trigram.
          this.trigramToDocumentMap[trigram] = documents = new HashSet<IDocument>();
        }

        documents.Add(document);
      }

      return this;
    }

    public TrigramIndex Remove(IDocument document)
    {
      if (document == null)
      {
        throw new ArgumentNullException(nameof(document));
      }

      this.documents.Remove(document);

      foreach (KeyValuePair<Trigram, HashSet<IDocument>> pair in this.trigramToDocumentMap)
      {
        pair.Value.Remove(document);
      }

      return this;
    }

    public void Clear()
    {
      this.documents.Clear();
      this.trigramToDocumentMap.Clear();
    }

    public bool Contains(IDocument document)
    {
      if (document == null)
      {
        throw new ArgumentNullException(nameof(document));
      }

      return this.documents.Contains(document);
    }

    public IEnumerable<IDocument> SimpleLookup(string query, SearchOptions options = SearchOptions.CaseSensitive)
    {
      // The exact pass takes the preliminary set as its universe; redoing the trigram intersection
      // there cannot shrink it further, so its real work is the substring check.
      HashSet<IDocument> preliminaryMatches = SimpleLookupInternal(query, this.documents, LookupMode.Preliminary, options);
      HashSet<IDocument> exactMatches = SimpleLookupInternal(query, preliminaryMatches, LookupMode.Exact, options);

      return exactMatches;
    }

    private HashSet<IDocument> SimpleLookupInternal(string query, HashSet<IDocument> universe, LookupMode lookupMode, SearchOptions options = SearchOptions.CaseSensitive)
    {
      // convert argument to lower case for case insensitive search
      if (options == SearchOptions.CaseInsensitive)
      {
        query = query.ToLowerInvariant();
      }
      
      // early trigram check
      HashSet<IDocument> matches = new HashSet<IDocument>(universe);

      // A query under three characters yields no trigrams, so the candidate set stays the whole
      // universe; only trigrams already in the map narrow it.
      foreach (Trigram trigram in this.GetTrigrams(query))
      {
        // pick documents for each trigram
        HashSet<IDocument> trigramDocuments;
        if (this.trigramToDocumentMap.TryGetValue(trigram, out trigramDocuments))
        {
          matches.IntersectWith(trigramDocuments);
        }
      }

      // Candidates at this point share the query's indexed trigrams but need not contain the query
      // itself.
      if (lookupMode == LookupMode.Preliminary)
      {
        return matches;
      }

      HashSet<IDocument> exactMatches = new HashSet<IDocument>();
      foreach (IDocument document in matches)
      {
        if (options == SearchOptions.CaseInsensitive)
        {
          // Content is lower-cased on each check, because only the query was lowered above.
          if (document.GetContent().ToLowerInvariant().Contains(query))
          {
            exactMatches.Add(document);
          }
        }
        else if (document.GetContent().Contains(query))
        {
          exactMatches.Add(document);
        }
      }

      return exactMatches;
    }

    private HashSet<Trigram> GetTrigrams(string input)
    {
      HashSet<Trigram> trigrams = new HashSet<Trigram>();

      // Inputs shorter than three characters give an empty set.
      if (input.Length >= TrigramIndex.TrigramLength)
      {
        for (int i = 0; i < input.Length - TrigramIndex.TrigramLength; i++)
        {
          // Each Trigram lower-cases its text, so buckets ignore case even for case-sensitive
          // searches; the exact pass is what enforces case.
          trigrams.Add(new Trigram(input[i] + input[i + 1].ToString() + input[i + 2]));
        }
      }
      return trigrams;
    }

    private enum LookupMode
    {
      Preliminary, Exact
    }
  }
}
