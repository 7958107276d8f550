/*
 * Carries the options passed to number parsers and defines value equality over them. Equals and
 * GetHashCode are written to agree: a null NoDecimals counts as false, and a null Sample counts
 * the same as an empty one. Currency lists are compared only by their count, so two settings
 * naming different currencies of the same count are equal.
 */
using System;
using System.Collections.Generic;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// A number parsing settings.
    /// </summary>
    public class NumberParsingSettings
    {
        /// <summary>
        /// Initializes a new instance of the NumberParsingSettings class.
        /// </summary>
        /// <param name="ParserType">
        /// Тип парсера
        /// </param>
        /// <param name="DocId">
        /// Шаблон документа
        /// </param>
        /// <param name="NoDecimals">
        /// Нет дробной часта
        /// </param>
        /// <param name="NoFractionalAllowed">
        /// Разрешён ли вариант отсутствия разделителя дробной части
        /// </param>
        /// <param name="Currencies">
        /// Валюта документа
        /// </param>
        /// <param name="Sample">
        /// Образец
        /// </param>
        public NumberParsingSettings(
            ParserType ParserType,
            string DocId,
            bool? NoDecimals = null,
            bool? NoFractionalAllowed = null,
            List<ICurrency> Currencies = null, string Sample = null)
        {
            // Only null is refused, so the empty DocId that NumberParser.Parse uses by default
            // passes.
            if (DocId == null)
            {
                throw new ArgumentNullException("DocId");
            }

            this.NoDecimals = NoDecimals;
            this.NoFractionalAllowed = NoFractionalAllowed;

            this.ParserType = ParserType;
            this.Currencies = Currencies;
            this.Sample = Sample;
            this.DocId = DocId;
        }
        
        #region Public Properties

        public bool? NoDecimals { get; }
        
        public bool? NoFractionalAllowed { get; }

        public List<ICurrency> Currencies { get; }

        public ParserType ParserType { get; }

        public string Sample { get; }

        public string DocId { get; }

        #endregion

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null,obj))
            {
                return false;
            }
            if (ReferenceEquals(this,obj))
            {
                return true;
            }
            // An object of another type becomes null here, and the typed Equals then returns
            // false.
            return Equals(obj as NumberParsingSettings);
        }
        #region NoDec of class NumberParsingSettings

        bool noDec
        {
            get
            {
                // Folds a null NoDecimals into false, so settings built with null and with false
                // compare and hash alike.
                if (this.NoDecimals.HasValue)
                {
                    return this.NoDecimals.Value;
                }
                return false;
            }
        }
        #endregion

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XORing mixes each field in turn; unchecked lets the
                // multiplication wrap on overflow instead of throwing.
                var hashCode = this.noDec.GetHashCode();
                hashCode = (hashCode * 397) ^ this.ParserType.GetHashCode();
                // A null NoFractionalAllowed adds 0, the same as false does, which only causes a
                // hash collision; Equals still tells the two apart.
                hashCode = (hashCode * 397) ^ (this.NoFractionalAllowed.HasValue ? this.NoFractionalAllowed.GetHashCode() : 0);
                // Only the count enters the hash, matching Equals, which compares the lists by
                // count alone.
                hashCode = (hashCode * 397) ^ (Currencies != null ? Currencies.Count.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(Sample) ? Sample.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DocId != null ? DocId.GetHashCode() : 0);
                return hashCode;
            }
        }

        public bool Equals(NumberParsingSettings other)
        {
            if (other == null)
            {
                return false;
            }

            // True when both noDec values are equal; for example, NoDecimals null against false
            // passes, while null against true fails.
            if (this.noDec == false && other.noDec == false || this.noDec && other.noDec)
            {
                // NoFractionalAllowed must be null on both sides or hold the same value on both.
                if (!this.NoFractionalAllowed.HasValue && !other.NoFractionalAllowed.HasValue
                    ||
                    this.NoFractionalAllowed.HasValue && other.NoFractionalAllowed.HasValue
                    && this.NoFractionalAllowed.Value == other.NoFractionalAllowed.Value)
                {
                    if (this.ParserType == other.ParserType)
                    {
                        // A null and an empty Sample match each other; otherwise an exact,
                        // case-sensitive string match is needed.
                        if (string.IsNullOrEmpty(this.Sample) && string.IsNullOrEmpty(other.Sample)
                            ||
                            !string.IsNullOrEmpty(this.Sample) && this.Sample.Equals(other.Sample))
                        {
                            // DocId uses string equality, and Currencies match when both are null
                            // or when both have the same number of entries, whatever those entries
                            // are.
                            return
                                 string.Equals(this.DocId, other.DocId) &&
                                 ((this.Currencies == null && other.Currencies == null)
                                 ||
                                 (this.Currencies != null && other.Currencies != null &&
                                  this.Currencies.Count == other.Currencies.Count));
                        }
                    }
                }
            }

            return false;
        }
    }
}
