using System;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// Позволяет сконструировать инструменты для поиска структурных составляющих числа в неопознанной строке. 
    /// </summary>
    public static class NumberParsingAnalyser
    {
        /// <summary>
        /// Задаёт разделители для дробной части
        /// </summary>
        /// <param name="decimalSeparators">
        /// Разделители дробной части, допустимые анализатором
        /// </param>
        /// <returns>
        /// Инструмент анализатора
        /// </returns>
        public static INumberAnalyserFractionalPart DecimalSeparators(params string[] decimalSeparators)
        {
            return new NumberAnalyserFractionalPart(decimalSeparators);                        
        }
        /// <summary>
        /// No decimal separators are fixed here; useSample is set instead, so the separator is
        /// meant to come from the sample in the settings.
        /// </summary>
        public static INumberAnalyserFractionalPart UseSampleForDecimalSeparators()
        {
            return new NumberAnalyserFractionalPart(true);
        }

        private class NumberAnalyserFractionalPart : INumberAnalyserFractionalPart
        {
            private readonly string[] decimalSeparators;
            private readonly bool? useSample;

            /// <summary>
            /// Задаёт разделитель дробной и целой частей
            /// </summary>
            /// <param name="decimalSeparators"></param>
            public NumberAnalyserFractionalPart(string[] decimalSeparators)
            {
                this.decimalSeparators = decimalSeparators;                
            }

            public NumberAnalyserFractionalPart(bool useSample)
            {
                this.decimalSeparators = new string[0];
                this.useSample = useSample;
            }

            /// <summary>
            /// Задаёт длину дробной части числа (обязана быть строго соблюдена).
            /// </summary>
            /// <param name="fractionalLengths">
            /// Значение дробной части числа
            /// </param>
            /// <returns>
            /// Инструмент анализатора
            /// </returns>
            public INumberAnalyserIntegerPart FractionalPartLengthExactly(params int[] fractionalLengths)
            {
                // Exact lengths only; noFractionalPossible is false, so a value with no fractional
                // part does not fit.
                return new NumberAnalyserIntegerPart(decimalSeparators, useSample, false, false,fractionalLengths);
            }

            /// <summary>
            /// задаёт верхний предел длины дробной части (т.е. не более чем), начиная с этого значения включится режим жадного захвата дробной части, причем  в отсутствие разделителей, после них, будет взята максимальная длина дробной части
            /// </summary>
            /// <param name="noFractionalPossible"></param>
            /// <returns></returns>
            public INumberAnalyserIntegerPart FractionalPartLengthAny(bool noFractionalPossible = true)
            {
                // A length of -1 is passed as the marker for any fractional length.
                return new NumberAnalyserIntegerPart(decimalSeparators,useSample, noFractionalPossible, false, new []{-1});
            }

            public INumberAnalyserIntegerPart AdmitNoDecimals(bool anyWay, params int[] fractionalLengths)
            {
                return new NumberAnalyserIntegerPart(decimalSeparators,useSample, true, anyWay, fractionalLengths);
            }

            public INumberAnalyserIntegerPart AdmitInteger()
            {
                // Integers are always accepted, and when a fraction is present it must be two
                // digits long.
                return this.AdmitNoDecimals(true, 2);
            }

            public INumberAnalyserIntegerPart AdmitIntegerWithEndedSeparator()
            {
                // Like AdmitInteger, but also accepts a number ending in a bare separator, such as
                // "125.".
                return new NumberAnalyserIntegerPart(decimalSeparators,useSample, true, true,new []{2}){AllowEndedSeparator = true};
            }
        }

        private class NumberAnalyserIntegerPart : INumberAnalyserIntegerPart
        {
            /// <summary>
            /// Null only when none of the builder methods set it; every path shown passes true or
            /// false.
            /// </summary>
            private readonly bool? noFractionalPossible;
            private readonly string[] decimalSeparators;
            private readonly int[] fractionalLengths;
            private readonly bool? useSample;
            private readonly bool alwaysAllowNoFractional;
            private bool allowEndedSeparator;

            public NumberAnalyserIntegerPart(string[] decimalSeparators, bool? useSample, bool? noFractionalPossible, bool alwaysAllowNoFractional, params int[] fractionalLengths)
            {
                this.decimalSeparators = decimalSeparators;
                this.useSample = useSample;
                this.fractionalLengths = fractionalLengths;
                this.noFractionalPossible = noFractionalPossible;
                this.alwaysAllowNoFractional = alwaysAllowNoFractional;
            }

            public bool AllowEndedSeparator
            {
                get { return allowEndedSeparator; }
                set { allowEndedSeparator = value; }
            }

            /// <summary>
            /// Задаёт разделители для целой части числа
            /// </summary>
            /// <param name="separators">
            /// Полная совокупность разделителей (вырисовывается картина, когда все разделители должны совпать)
            /// </param>
            /// <returns>
            /// Строитель анализатора
            /// </returns>
            public INumberAnalyserCreator ThousandsSeparators(params string[] separators)
            {
                return ThousandsSeparators(Coincidence.Exact, separators);
            }

            /// <summary>
            /// Задвет разделители для целой части с учётом совпадения
            /// </summary>
            /// <param name="coincidence"></param>
            /// <param name="separators"></param>
            /// <exception cref="ArgumentOutOfRangeException"></exception>
            /// <returns></returns>
            public INumberAnalyserCreator ThousandsSeparators(Coincidence coincidence, params string[] separators)
            {
                IIntegerPartChecker checker;
                switch (coincidence)
                {
                    case Coincidence.Exact :
                        checker=new IntegerPartChecker(separators);
                        break;
                    case Coincidence.ExtraneousSymbolsAcceptable:
                        checker = new IntegerPartWeakChecker(separators);
                        break;
                    default :
                        // Only the two known coincidence modes are accepted.
                        throw new ArgumentOutOfRangeException("coincidence", coincidence, null);
                }
                return ThousandsSeparators(checker);
            }

            public INumberAnalyserCreator ThousandsSeparators(IIntegerPartChecker integerPartChecker)
            {
                return new NumberAnalyserCreator(integerPartChecker, fractionalLengths, decimalSeparators,this.useSample, noFractionalPossible, alwaysAllowNoFractional, AllowEndedSeparator);
            }
        }

        /// <summary>
        /// Immutable snapshot of every builder choice; StructureSearcher reads it through
        /// INumberAnalyserSettings.
        /// </summary>
        private class NumberAnalyserCreator : INumberAnalyserCreator, INumberAnalyserSettings
        {
            public string[] ThousandSeparators{get;}
            
            public IIntegerPartChecker IntegerPartChecker { get;  }
            
            public int[] FractionalLengths{get;} 
            
            public string[] DecimalSeparators{get;}
            
            public bool? UseSample { get;}

            public bool? NoFractionalPossible { get;}
            
            public bool AlwaysAllowNoFractional{get;}
            
            public bool AllowEndedSeparator {get; }

            public NumberAnalyserCreator(IIntegerPartChecker integerPartChecker, int[] fractionalLengths, string[] decimalSeparators, bool? useSample,bool? noFractionalAllowed, bool alwaysAllowNoFractional, bool allowEndedSeparator)
            {
                IntegerPartChecker = integerPartChecker;
                FractionalLengths = fractionalLengths;
                DecimalSeparators = decimalSeparators;
                this.UseSample = useSample;
                NoFractionalPossible = noFractionalAllowed;
                AlwaysAllowNoFractional = alwaysAllowNoFractional;
                AllowEndedSeparator = allowEndedSeparator;
            }

            /// <summary>
            /// Возвращает условие разбора структуры с заданнными параметрами
            /// </summary>
            /// <returns>
            /// Условие разбора структуры числа
            /// </returns>
            public INumberParsingRule Create()
            {
                return new StructureSearcher(this);
            }
        }
    }
}
