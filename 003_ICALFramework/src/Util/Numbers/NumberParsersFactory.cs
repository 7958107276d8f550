/*
 * Maps each ParserType to a Lazy wrapper, so each parser is built on the first GetParser call for
 * its type, and that one instance is returned afterwards.
 */
using System;
using System.Collections.Generic;

namespace ICAL.Framework.Util.Numbers
{
    public class NumberParsersFactory
    {
        private readonly IDictionary<ParserType,Lazy<INumberParser>> parsersCache=new Dictionary<ParserType,Lazy<INumberParser>>();

        public NumberParsersFactory()
        {
            parsersCache.Add(ParserType.Amount, CreateParser<AmountParser>());
            parsersCache.Add(ParserType.NoDecimals, CreateParser<NoDecimalsParser>());
            parsersCache.Add(ParserType.Quantity, CreateParser<QuantityParser>());
            parsersCache.Add(ParserType.TableAmountCandidate, CreateParser<TableAmountCandidateParser>());
            parsersCache.Add(ParserType.GeneralNumbers,CreateParser<GeneralNumbersParser>());
        }

        private Lazy<INumberParser> CreateParser<T>()
            where T:INumberParser, new()
        {
            // The Lazy constructor taking only a factory defaults to thread-safe creation, so
            // concurrent first calls still build a single instance.
            return new Lazy<INumberParser>(() => new T());
        }

        public INumberParser GetParser(NumberParsingSettings settings)
        {
            // A ParserType with no entry makes the dictionary indexer throw KeyNotFoundException.
            return parsersCache[settings.ParserType].Value;
        }
    }
}
