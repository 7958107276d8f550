/*
 * Wraps a setting as text and converts that text on demand into byte, int, long, double, bool or
 * char, throwing InvalidCastException whenever the text does not parse. The constructor turns any
 * non-null object into a string once through Convert.ToString, and every getter then works on that
 * string. A null setting leaves the text null. Equality and hashing compare that text
 * case-sensitively, so settings built from 1 and "1" are equal, while "True" and "true" are not.
 */
using System;
using System.Globalization;

namespace ICAL.Framework.Settings
{
    public class SettingSimple : ISettingSimple
    {
        /// <summary>
        /// Null only when the constructor received null; otherwise the string form of the setting.
        /// </summary>
        private string value;

        public bool HasValue
        {
            get
            {
                // Whitespace-only text counts as no value: "  " gives false here, while
                // GetStringValue still returns "  ".
                return value != null && value.Trim() != "";
            }
        }

        public SettingSimple(object setting)
        {
            if (setting != null)
            {
                value = Convert.ToString(setting);
            }
        }

        #region ISettingSimple Members

        public Byte GetByteValue()
        {
            Byte result;

            // TryParse fails on null and on anything outside 0 to 255, so "256" and "-1" both end
            // in the exception below.
            if (!Byte.TryParse(value, out result))
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Byte type.");
            }

            return result;
        }

        public Object GetValue()
        {
            // Unlike GetStringValue, which passes null through, this refuses a null value.
            if (value == null)
            {
                throw new InvalidCastException("Value cannot be null.");
            }
            return value;
        }

        public override bool Equals(Object obj)
        {
            SettingSimple compareTo = obj as SettingSimple;
            if (compareTo == null)
                return false;


            // Two settings built from null are equal, which matches GetHashCode returning 0 for
            // both.
            if (value == null)
            {
                if (compareTo.value == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (value.Equals(compareTo.value))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public Boolean GetBooleanValue()
        {
            Boolean result = false;
            // Only "true" or "false", in any letter case and optionally padded with whitespace,
            // parse; "1" or "yes" throw.
            if (!Boolean.TryParse(value, out result))
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to bool type.");
            }

            return result;
        }

        public char GetCharValue()
        {
            // Exactly one character is required; "" and "ab" both throw.
            if (value.Length == 1)
            {
                return value[0];
            }
            throw new InvalidCastException("The value of SettingSimple cannot be cast to char type.");
        }

        public double GetDoubleValue()
        {
            Double result = 0;
            // Uses the invariant culture with a decimal point, leading sign and surrounding whitespace:
            // "1.5" and "-1" parse, but "1,000" and "1e3" fail.
            if (!Double.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out result))
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to double type.");
            }

            return result;
        }

        public Int32 GetIntValue()
        {
            Int32 result = 0;
            // Integer text only: " 42 " and "-7" parse, but "4.0" and "2147483648" fail.
            if (!Int32.TryParse(value, out result))
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Int32 type.");
            }

            return result;
        }

        public Int64 GetLongValue()
        {
            Int64 result = 0;
            if (!Int64.TryParse(value, out result))
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Int32 type.");
            }

            return result;
        }

        public string GetStringValue()
        {
            // Returns the stored text untouched, including null or whitespace-only text.
            return value;
        }

        #endregion
    }
}
