using System.Collections.Generic;
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    /// <summary>
    /// Parte entera de importe. Implementa una búsqueda relajada.
    /// </summary>
    public class IntegerPartWeakChecker : IIntegerPartChecker, INumberParsingRule
    {
        private readonly string[] allowableThousandsSeparators;

        /// <summary>
        /// Constructor de la parte entera del importe
        /// </summary>
        /// <param name="allowableThousandsSeparators">Posibles separadores de millar o miles</param>
        public IntegerPartWeakChecker(params string[] allowableThousandsSeparators)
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
                //Check method applied to AmountBuilder.Group objects. This method filters the list to obtain the complete amount.
                string integerPart = string.Join("",
                                                 amount.IntegerPartGroups
                                                       .Where(g => g.Numeric ||
                                                                   (allowableThousandsSeparators.Length > 0 &&
                                                                    allowableThousandsSeparators.Contains(g.Word)))
                                                       .Select(g => g.Word));
                //The spaces are eliminated, so we have to re-split the amount using the internal Method AmountBuilder.SplitByGroups and filter the groups to obtain the integer part. 
                List<AmountBuilder.Group> splittedGroups = new List<AmountBuilder.Group>();
                AmountBuilder.SplitByGroups(integerPart, splittedGroups);
                
                amount.IntegerPart = string.Join(string.Empty, 
                                                 splittedGroups.Where(p => p.Numeric).Select(p => p.Word));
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
            if(numericGroups == null)
            {
                return false;
            }

            string temporalIntegerPart = string.Join("", numericGroups
                                                               .Where(g =>
                                                                      g.Numeric ||
                                                                      (allowableThousandsSeparators.Length > 0 &&
                                                                       allowableThousandsSeparators.Contains(g.Word)))
                                                               .Select(g => g.Word));
      
            List<AmountBuilder.Group> splittedGroups = new List<AmountBuilder.Group>();
            AmountBuilder.SplitByGroups(temporalIntegerPart, splittedGroups);
            
            if(splittedGroups.Count == 1 && splittedGroups[0].Numeric)
            {
                return true;
            }

            // The first-group test looks at the original groups, not the re-split ones, so a
            // leading non-numeric group fails even if it was dropped from the join. If nothing
            // was kept, there is no match.
            bool match = splittedGroups.Count > 0 && splittedGroups.Last().Numeric && numericGroups.First().Numeric;
            string thousandsSeparator = null;
            for(int index = splittedGroups.Count - 1; index >= 0 & match; index--)
            {
                if(splittedGroups[index].Numeric)
                {
                    match = index == 0 || splittedGroups[index].Word.Length == 3;
                }
                else
                {
                    match = allowableThousandsSeparators.Contains(splittedGroups[index].Word) &&
                            (thousandsSeparator == null ||
                             thousandsSeparator == splittedGroups[index].Word);
                    thousandsSeparator = splittedGroups[index].Word;
                }
            }

            return match;
        }
    }
}
