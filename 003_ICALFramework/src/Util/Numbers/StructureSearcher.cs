/*
 * Recognises an amount from the layout of its numeric groups: an integer part, then an optional
 * decimal separator and a fractional part of an allowed length. ApplyTo picks the decimal
 * separators, either fixed or read from the settings sample, and decides whether an integer with
 * no fraction may be accepted. It either accepts the groups as an integer or passes them to
 * ProcessIntegerAndFractional when the next-to-last group is a decimal separator. On both paths
 * the IIntegerPartChecker validates the integer groups and fills IntegerPart, and then the
 * fractional part and separator are set and Complete is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// Searcher of amounts with a fairly reasonable structure of type X.XXX.XXX(,|.)XX?
    /// </summary>
    public class StructureSearcher : INumberParsingRule
    {
        private readonly int defaultFractionalPartLength = 2;
        private readonly List<string> decimalSeparators;
        private readonly IIntegerPartChecker integerPartChecker;
        private readonly int[] fractionalPartLengths;
        /// <summary>
        /// Null or false uses the configured separators; true replaces them with the single
        /// separator read from the sample.
        /// </summary>
        private readonly bool? useSample;
        /// <summary>
        /// Together with settings.NoFractionalAllowed, this allows an amount with no fractional
        /// part; null counts as false.
        /// </summary>
        private readonly bool? noFractionalPossible;
        private readonly bool alwaysAllowNoFractional;
        /// <summary>
        /// Lets an amount that ends in a decimal separator, such as "12.", be taken as an integer.
        /// </summary>
        private readonly bool allowEndedSeparator;

        /// <summary>
        /// Constructor de la regla gramatical de búsqueda de importes condicionada por la estructura del importe
        /// </summary>
        /// <param name="decimalSeparators">Separador(es) de decimales</param>
        /// <param name="fractionalPartLengths">Números de posiciones válidos de la parte fraccional</param>
        /// <param name="exclude">Posibles separadores de millar o miles</param>
        public StructureSearcher(string[] decimalSeparators, int[] fractionalPartLengths,
                                 params string[] exclude)
          : this(decimalSeparators, fractionalPartLengths, new IntegerPartChecker(exclude))
        {
        }

        /// <summary>
        /// Constructor de la regla gramatical de búsqueda de importes condicionada por la estructura del importe
        /// </summary>
        /// <param name="decimalSeparators">Separador(es) de decimales</param>
        /// <param name="fractionalPartLengths">Números de posiciones válidos de la parte fraccional</param>
        /// <param name="integerPartChecker">Verificador de la parte entera del importe</param>
        public StructureSearcher(string[] decimalSeparators, int[] fractionalPartLengths,
                                 IIntegerPartChecker integerPartChecker)
        {
            if(decimalSeparators == null)
            {
                throw new ArgumentNullException("decimalSeparators");
            }

            if(integerPartChecker == null)
            {
                throw new ArgumentNullException("integerPartChecker");
            }

            // These constructors leave noFractionalPossible and alwaysAllowNoFractional unset, so
            // an amount built this way is not accepted as an integer with no fraction.
            this.decimalSeparators = new List<string>(decimalSeparators);
            this.fractionalPartLengths = fractionalPartLengths;
            this.integerPartChecker = integerPartChecker;
        }

        internal StructureSearcher(INumberAnalyserSettings settings)
        {
            // When no lengths are given, the default is two fractional digits.
            fractionalPartLengths = settings.FractionalLengths ?? new[] { defaultFractionalPartLength };
            noFractionalPossible = settings.NoFractionalPossible;
            decimalSeparators = settings.DecimalSeparators.ToList();
            useSample = settings.UseSample;
            alwaysAllowNoFractional = settings.AlwaysAllowNoFractional;
            allowEndedSeparator = settings.AllowEndedSeparator;
            // Without an explicit checker, a strict IntegerPartChecker is built from the thousands
            // separators.
            integerPartChecker = settings.IntegerPartChecker ?? new IntegerPartChecker(settings.ThousandSeparators);
        }

        /// <summary>
        /// Apply de regla a ejecutar
        /// </summary>
        /// <param name="amount">AmountBuilder en elaboración</param>
        /// <param name="settings">Configuración de la ejecución</param>
        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            // There is nothing to parse, and this check also guards the Last() calls below.
            if(amount.NumericGroups.Count == 0)
            {
                return;
            }
            
            List<string> decimalSeparators;
            if(useSample == null || !useSample.Value)
            {
                decimalSeparators = new List<string>(this.decimalSeparators);
            }
            else
            {
                decimalSeparators = new List<string>();
                // Example: the sample "1.234,56" gives ",". A sample that does not end in a
                // separator and two digits gives an empty string as the only separator.
                decimalSeparators.Add(ExractDecimalSeparator(settings.Sample));
            }

            bool allowNoFractional;
            if(!alwaysAllowNoFractional)
            {
                // Both the rule's NoFractionalPossible and the per-call NoFractionalAllowed must
                // be true; a null in either counts as false.
                allowNoFractional = noFractionalPossible != null && noFractionalPossible.Value &&
                                    (settings.NoFractionalAllowed ?? false);
            }
            else
            {
                allowNoFractional = true;
            }


            // A single negative length, as in { -1 }, accepts a fractional part of any length.
            bool anyFractionalLength = fractionalPartLengths.Length == 1 && fractionalPartLengths[0] < 0;

            AmountBuilder.Group lastGroup = amount.NumericGroups.Last();
            // An ending separator counts only when allowEndedSeparator is set and the last group
            // is one of the active decimal separators.
            bool endedSeparator = allowEndedSeparator && decimalSeparators.Contains(lastGroup.Word);

            if(allowNoFractional && (lastGroup.Numeric ||
               endedSeparator))
            {
                // The length test also applies to integer candidates. With lengths { 2 }, "12"
                // passes because it is one group, but "1,234" fails because its last group has
                // three characters.
                if((anyFractionalLength
                    || amount.NumericGroups.Count == 1
                    || fractionalPartLengths.Contains(lastGroup.Word.Length))
                ||
                   endedSeparator)
                {
                    // Even when an integer is allowed, a decimal separator in next-to-last place
                    // takes precedence, so "1.234,56" is parsed with a fractional part.
                    if(amount.NumericGroups.Count >= 3 &&
                       decimalSeparators.Contains(amount.NumericGroups[amount.NumericGroups.Count - 2].Word))
                    {
                        ProcessIntegerAndFractional(amount, settings);
                        return;
                    }
                    // A trailing separator group is left out of the integer check, so "12." is
                    // checked as "12".
                    var lastGroups = endedSeparator
                                         ? amount.NumericGroups.Take(amount.NumericGroups.Count - 1)
                                         : amount.NumericGroups;
                    
                    if(integerPartChecker.Check(new List<AmountBuilder.Group>(lastGroups)))
                    {
                        // Passes the index of the last integer group, which is Count - 1, or Count
                        // - 2 when the amount ends in a separator.
                        amount.SetIntegerPartCandidate(amount.NumericGroups.Count - (endedSeparator ? 2 : 1));
                        integerPartChecker.ApplyTo(amount, settings);
                        amount.FractionalPart = string.Empty;
                        amount.DecimalSeparator = string.Empty;
                        amount.Complete();
                        return;
                    }
                }
            }

            // This is the fractional path. It needs at least three groups, a numeric last group of
            // an allowed length and a decimal separator just before it, e.g. "1,234.56" with
            // lengths { 2 }.
            if(amount.NumericGroups.Count >= 3 && lastGroup.Numeric &&
               (anyFractionalLength || fractionalPartLengths.Contains(lastGroup.Word.Length))
               && decimalSeparators.Contains(
                    amount.NumericGroups[amount.NumericGroups.Count - 2].Word))
            {
                ProcessIntegerAndFractional(amount, settings);
            }
        }

        private void ProcessIntegerAndFractional(AmountBuilder amount, NumberParsingSettings settings)
        {
            // Only the groups before the separator and the fractional part are checked; if they
            // fail, the amount is not changed.
            if(integerPartChecker.Check(
                new List<AmountBuilder.Group>(
                    amount.NumericGroups.Take(amount.NumericGroups.Count - 2))))
            {
                string decimalSeparator = amount.NumericGroups[amount.NumericGroups.Count - 2].Word;
                // The separator group is rewritten to "." while the original separator is kept.
                // For example, "1.234,56" ends with FractionalPart "56" and DecimalSeparator ",".
                amount.NumericGroups[amount.NumericGroups.Count - 2].Word = ".";
                amount.SetIntegerPartCandidate(amount.NumericGroups.Count - 3);
                integerPartChecker.ApplyTo(amount, settings);
                amount.FractionalPart = amount.NumericGroups.Last().Word;
                amount.DecimalSeparator = decimalSeparator;
                amount.Complete();
            }
        }

        private string ExractDecimalSeparator(string totalAsSample)
        {
            // Matches a final '.' or ',' followed by exactly two digits. For example, "1.234,56"
            // gives "," and "1234" gives an empty string.
            var regex = new System.Text.RegularExpressions.Regex(@"^.*(?<sep>[\.,])\d{2}$");
            var match = regex.Match(totalAsSample);

            return match.Success && match.Groups["sep"] != null ? match.Groups["sep"].Value : string.Empty;
        }
    }
}
