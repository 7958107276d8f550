using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICAL.ComponentAccess;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// Support actual parsing of amount
    /// </summary>
    public class AmountBuilder
    {
        private readonly string original;

        private readonly List<string> originalWords;
        
        /// <summary>
        /// The integer part.
        /// </summary>
        private string integerPart;

        private bool integerPartSetted;

        /// <summary>
        /// The fractional part.
        /// </summary>
        private string fractionalPart;

        /// <summary>
        /// The fractional part setted.
        /// </summary>
        private bool fractionalPartSetted;
        private string isoCode;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AmountBuilder"/> class.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        public AmountBuilder(string source)
        {
            original = source;
            // Splitting on single spaces keeps empty entries, so two adjacent spaces yield an
            // empty word in OriginalWords.
            originalWords = source.Split(new[] { ' ' }).ToList();
            Init(source);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmountBuilder"/> class.
        /// </summary>
        /// <param name="words">
        /// The words.
        /// </param>
        public AmountBuilder(List<IWord> words)
        {
            // Words are joined with one space, so the text that Amount receives as its original
            // differs from the raw words only by that separator.
            original = string.Join(" ", words.Select(w => w.Text));
            originalWords = words.Select(w => w.Text).ToList();
            Init(original);
        }

        /// <summary>
        /// Инициализация последовательности чисел.
        /// </summary>
        /// <param name="source">
        /// Исходное значение числа
        /// </param>
        private void Init(string source)
        {
            // удаление групп пробелов внутри числа
            // удаление лишних пробелов по краям
            string cleanSource = Regex.Replace(source, @"\s{2,}", string.Empty).Trim();

            // Every call replaces the group list, so Replace, Remove and RemoveLast rebuild the
            // groups from the joined text rather than editing them in place.
            NumericGroups = new List<Group>();

            // разделяем строку на массив чисел с разделителями
            SplitByGroups(cleanSource, NumericGroups);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Всевышее зло. 
        /// Говорит о неудаче при попытке разбора строки
        /// </summary>
        public bool Failed { get; set; }

        public IEnumerable<string> OriginalWords
        {
            get
            {
                foreach (var originalWord in originalWords)
                {
                    yield return originalWord;
                }
            }
        }

        public void Complete()
        {
            // Completion requires all three parts to be set; an amount with no fractional part
            // must still assign an empty FractionalPart and DecimalSeparator first.
            if (IntegerPart== null || FractionalPart==null || DecimalSeparator==null)
            {
                throw new InvalidOperationException();
            }
            // Once set, NumberParser stops running further searching rules.
            Completed = true;
        }
        /// <summary>
        /// Признак завершения процесса распознавания
        /// </summary>
        public bool Completed { get; private set;}

        /// <summary>
        /// Массив чисел разделенных разделителями
        /// </summary>
        public List<Group> NumericGroups { get; private set; }

        /// <summary>
        /// Выбранные числовые группы, которые представляют целую часть суммы
        /// </summary>
        public List<Group> IntegerPartGroups { get; private set; }

        /// <summary>
        /// Takes groups 0 through ind inclusive; ind must be below NumericGroups.Count or the
        /// indexer throws.
        /// </summary>
        public void SetIntegerPartCandidate(int ind)
        {
            IntegerPartGroups = new List<Group>();
            for (var s = 0; s <= ind; s++)
            {
                IntegerPartGroups.Add(NumericGroups[s]);
            }
        }

        /// <summary>
        /// Значение целой частиы.
        /// </summary>
        public string IntegerPart
        {
            get { return integerPart; }

            set
            {
                // A null value throws here, because Equals is called on the new value.
                if (!value.Equals(integerPart))
                {
                    if (!integerPartSetted)
                    {
                        integerPartSetted = true;
                    }

                    integerPart = value;

                }
            }
        }

        /// <summary>
        /// Значение дробной части
        /// </summary>
        public string FractionalPart
        {
            get { return fractionalPart; }

            set
            {
                // A null value throws here, because Equals is called on the new value.
                if (!value.Equals(fractionalPart))
                {
                    if (!fractionalPartSetted)
                    {
                        fractionalPartSetted = true;
                    }

                    fractionalPart = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Признак отрицательного знака числа
        /// </summary>
        public bool Negative { get; set; }

        /// <summary>
        /// Символ валюты
        /// </summary>
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Структура валюты
        /// </summary>
        public ICurrency Currency { get; set; }

        /// <summary>
        /// Префикс суммы
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Символ разделения целой и дробной части
        /// </summary>
        public string DecimalSeparator { get; set; }

        public string ISOCode
        {
            get { return isoCode; }
            set { isoCode = value; }
        }
        #region Other Methods

        public Amount CreateAmount()
        {
            return new Amount(original, IntegerPart, FractionalPart, DecimalSeparator, Negative, CurrencySymbol);
        }

        public void SetValue(string value)
        {
            Init(value);
        }

        public void Replace(string oldValue, string newValue)
        {
            var sorce = NumericGroups;

            foreach (Group t in sorce)
            {
                // Edits are made per group, so an oldValue spanning a digit group and a separator
                // group is never matched.
                t.Word = t.Word.Replace(oldValue, newValue);
            }

            // Re-splitting lets the replaced text form new groups, e.g. "O" replaced by "0" merges
            // "1", "O", "5" into one numeric group "105".
            Init(JoinAll());
        }

        public bool StartsWith(string value)
        {            
            return NumericGroups.Count > 0 && NumericGroups[0].Word.StartsWith(value);
        }

        public bool EndsWith(string value)
        {
            return NumericGroups.Count > 0 && NumericGroups.Last().Word.EndsWith(value);
        }

        public void UpdateWeight(double increase)
        {

        }

        public void Remove(string toRemove)
        { 
            foreach (Group t in NumericGroups)
            {
                t.Word = t.Word.Replace(toRemove, string.Empty);
            }

            Init(JoinAll());
        }

        public string JoinAll(string separator = " ")
        {
            // The separator argument is ignored; groups are concatenated with nothing between
            // them, and a separator group holding " " keeps its space.
            return string.Join("", NumericGroups.Select(p => p.Word));
        }

        public void RemoveLast(string toRemove)
        {
            if (NumericGroups.Count > 0)
            {
                var g = NumericGroups.Last();
                // Replace removes every occurrence inside the last group, not only a trailing one.
                g.Word = g.Word.Replace(toRemove, string.Empty);
                Init(JoinAll());
            }
        }

        /// <summary>
        /// Разбивает строку на группы символов - цифровые и нецифровые
        /// </summary>
        /// <param name="cleanSource"></param>
        /// <param name="numericGroups"></param>
        internal static void SplitByGroups(string cleanSource, List<Group> numericGroups) 
        {
            for (int i = 0; i < cleanSource.Length; i++)
            {
                if (char.IsDigit(cleanSource[i]))
                {
                    // The helper leaves i on the last character it consumed, so the loop's i++
                    // moves to the first character of the next group.
                    AddNumericGroup(cleanSource, ref i, numericGroups);
                }
                else
                {
                    AddNonNumericGroup(cleanSource, ref i, numericGroups);
                }
            }
        }

        private static void AddNonNumericGroup(string source, ref int i, List<Group> numericGroups)
        {
            var word = string.Empty;
            while (i < source.Length && !char.IsDigit(source[i]))
            {
                word += source[i].ToString();
                i++;                
            }
            // Steps back one so the caller's loop increment does not skip the digit that ended
            // this run.
            i--;
            word = word.Trim();

            if (word.Length == 0)
            {
                // A whitespace-only run becomes a single-space group, so spacing between digits
                // stays visible as a separator, e.g. "1 234" gives "1", " ", "234".
                word = " ";
            }
            numericGroups.Add(new Group(false, word));
        }

        private static void AddNumericGroup(string source, ref int i, List<Group> numericGroups)
        {
            var word = string.Empty;
            while (i < source.Length && char.IsDigit(source[i]))
            {
                word += source[i].ToString();
                i++;                
            }
            i--;
            numericGroups.Add(new Group(true, word.Trim()));
        }
        #endregion

        /// <summary>
        /// Группа символов из которых состоит число
        /// </summary>
        public class Group
        {
            public Group(bool numeric,string word)
            {
                Numeric = numeric;
                Word = word;
            }

            public bool Numeric { get; }

            public bool Separator { get { return !Numeric; } }

            public string Word { get; set; }

            public override string ToString()
            {
                return string.Format("{0}: {1}",Numeric?"Numeric":"Separator", Word);
            }
        }
    }
}
