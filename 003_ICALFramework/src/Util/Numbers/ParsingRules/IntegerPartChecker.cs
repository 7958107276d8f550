using System.Collections.Generic;
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    /// <summary>
    /// Parte entera de importe. Implementa una búsqueda estricta basada en una máscara entera "^(\.|\,|\-|\^|" \")?\d{1,3}((\.|\,|\-|\^|" \")\d{3})*(\.|\,|\-|\^|" \")?"
    /// </summary>
    public class IntegerPartChecker : IIntegerPartChecker, INumberParsingRule
    {
        private readonly string[] allowableThousandsSeparators;

        /// <summary>
        /// Constructor de la parte entera del importe
        /// </summary>
        /// <param name="allowableThousandsSeparators">Posibles separadores de millar o miles</param>
        public IntegerPartChecker(params string[] allowableThousandsSeparators)
        {
            this.allowableThousandsSeparators = allowableThousandsSeparators;
        }

        /// <summary>
        /// Apply de regla a ejecutar
        /// </summary>
        /// <param name="amount">AmountBuilder en elaboración</param>
        /// <param name="settings">Configuración de la ejecución</param>
        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            if(Check(amount.IntegerPartGroups))
            {
                amount.IntegerPart = string.Join(string.Empty,
                                                 amount.IntegerPartGroups
                                                       .Where(p => p.Numeric)
                                                       .Select(p => p.Word));
            }
        }

        /// <summary>
        /// Verifica si los grupos que componen la parte entera de un importe respetan los márgenes entables para
        /// ser una parte entera.
        /// </summary>
        /// <param name="numericGroups">Agrupación de los caracteres numéricos</param>
        /// <returns>true: si los dígitos de archivo son una parte entera verificada.</returns>
        public bool Check(List<AmountBuilder.Group> numericGroups)
        {
            if(numericGroups == null || numericGroups.Count == 0)
            {
                return false;
            }

            // A single numeric group of any length passes, e.g. "1234567".
            if(numericGroups.Count == 1 && numericGroups[0].Numeric)
            {
                return true;
            }

            // Groups must start and end with digits, so a leading or trailing separator fails.
            // Last() would throw on an empty list.
            bool match = numericGroups.Last().Numeric && numericGroups.First().Numeric;
            string thousandsSeparator = null;
            // The scan runs from right to left and stops at the first mismatch. The
            // non-short-circuit "&" has the same effect here, since both sides are bool.
            for(int index = numericGroups.Count - 1; index >= 0 & match; index--)
            {
                if(numericGroups[index].Numeric)
                {
                    match = index == 0 || numericGroups[index].Word.Length == 3;
                }
                else
                {
                    // The first separator found sets the one that all others must equal, so
                    // "1,234.567" fails.
                    match = allowableThousandsSeparators.Contains(numericGroups[index].Word) && (thousandsSeparator == null ||
                                                        thousandsSeparator == numericGroups[index].Word);
                    thousandsSeparator = numericGroups[index].Word;
                }
            }
            return match;   
        }
    }
}
