/*
 * Memoizes number parsing in two levels, first by document id and then by candidate text and
 * settings, so each distinct combination reaches a parser from NumberParsersFactory once. When an
 * unseen document id arrives and more than 50 documents are held, all but the 25 newest document
 * entries are evicted before the new one is added. ICandidate input is reduced to its words' text
 * joined by single spaces and then cached like a plain string.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util.Numbers;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ICAL.Framework.Util
{
  internal class NumbersCache
  {
    private readonly NumberParsersFactory numberParsersFactory;
    private readonly ConcurrentDictionary<string, DocCacheItem> parsedNumbers = new ConcurrentDictionary<string, DocCacheItem>();
    private readonly int maxCount = 25;
    private readonly object lockObj = new object();

    public NumbersCache(NumberParsersFactory numberParsersFactory)
    {
      this.numberParsersFactory = numberParsersFactory;
    }

    public Amount GetOrAdd(string candidate, NumberParsingSettings settings)
    {
      // Null settings or a null DocId are filed under the empty document id.
      string docId = settings?.DocId ?? "";
      if (!parsedNumbers.ContainsKey(docId))
      {
        lock (lockObj)
        {
          // Eviction runs only on a document miss and under the lock. With 51 entries, the 26 with
          // the lowest OrderNumber are removed, leaving 25.
          if (parsedNumbers.Count > 2 * maxCount)
          {
            var toRemove = parsedNumbers.ToList().OrderByDescending(d => d.Value.OrderNumber).Skip(maxCount).Select(d => d.Key).ToList();
            foreach (var key in toRemove)
            {
              parsedNumbers.TryRemove(key, out DocCacheItem value);
            }
          }

        }

      }

      return parsedNumbers.GetOrAdd(docId, (s) => new DocCacheItem(numberParsersFactory)).GetOrAdd(candidate, settings);
    }

    public Amount GetOrAdd(ICandidate candidate, NumberParsingSettings settings)
    {
      var wordcandidates = new System.Collections.Generic.List<IWord>();
      for (int i = 0; i < candidate.WordCount; i++)
      {
        wordcandidates.Add(candidate.GetWord(i));
      }

      string candidateText = string.Join(" ", wordcandidates.Select(w => w.Text));

      return GetOrAdd(candidateText, settings);

    }

    private class DocCacheItem
    {
      private readonly NumberParsersFactory parsersFactory;
      /// <summary>
      /// Shared by all entries; Interlocked.Increment gives each new entry a unique, rising
      /// creation number that sets the eviction order.
      /// </summary>
      private static int globalCounter;
      private readonly int orderNumber;
      private readonly ConcurrentDictionary<string, ConcurrentDictionary<NumberParsingSettings, Amount>> items;

      public DocCacheItem(NumberParsersFactory parsersFactory)
      {
        this.parsersFactory = parsersFactory;
        orderNumber = Interlocked.Increment(ref globalCounter);
        items = new ConcurrentDictionary<string, ConcurrentDictionary<NumberParsingSettings, Amount>>();
      }

      public int OrderNumber => orderNumber;

      public Amount GetOrAdd(string candidate, NumberParsingSettings settings)
      {
        // Settings act as a dictionary key, so reuse depends on NumberParsingSettings equality.
        // Null settings are replaced by default Amount settings with an empty document id.
        return items.GetOrAdd(candidate, (c) => new ConcurrentDictionary<NumberParsingSettings, Amount>())
          .GetOrAdd(settings ?? new NumberParsingSettings(ParserType.Amount, "", null, null, null, null), 
            (s) => parsersFactory.GetParser(s).Parse(candidate, s));
      }
    }
  }
}
