/*
 * Holds a fixed double and converts it on demand through System.Convert, rethrowing every
 * conversion failure as InvalidCastException. The integral getters round and check range, and the
 * bool getter tests for non-zero. The string getter uses the invariant culture, so the decimal
 * point is always "." whatever the machine's culture. HasValue is always true, and equality
 * matches only another SettingSimpleDouble holding an equal number.
 */
using System;
using System.Globalization;

namespace ICAL.Framework.Settings
{
    public class SettingSimpleDouble : ISettingSimple
    {
        private Double value;

        public bool HasValue
        {
            get
            {
                return true;
            }
        }

        public SettingSimpleDouble(Double setting)
        {
            value = setting;
        }

        #region ISettingSimple Members

        public Byte GetByteValue()
        {
            try
            {
                // Convert.ToByte rounds to the nearest integer with ties to even: 2.5 gives 2 and
                // 3.5 gives 4. Values such as 255.6, -0.6 or NaN overflow and surface as
                // InvalidCastException.
                return Convert.ToByte(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Byte type.");
            }
        }

        public Int32 GetIntValue()
        {
            try
            {
                // Same rounding as GetByteValue, so 7.5 gives 8 and -7.5 gives -8; values beyond
                // the Int32 range throw.
                return Convert.ToInt32(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Int type.");
            }
        }

        public Int64 GetLongValue()
        {
            try
            {
                return Convert.ToInt64(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to long type.");
            }
        }

        public double GetDoubleValue()
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Double type.");
            }
        }

        public Boolean GetBooleanValue()
        {
            try
            {
                // Any non-zero value, NaN included, is true; only 0.0 and -0.0 are false.
                return Convert.ToBoolean(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Boolean type.");
            }
        }

        public char GetCharValue()
        {
            try
            {
                // Convert.ToChar rejects a double, so this always throws.
                return Convert.ToChar(value);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Char type.");
            }
        }

        public string GetStringValue()
        {
            try
            {
                // 1.5 becomes "1.5" on every machine, never "1,5".
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to String type.");
            }
        }

        public Object GetValue()
        {
            return value;
        }

        public override bool Equals(Object obj)
        {
            SettingSimpleDouble compareTo = obj as SettingSimpleDouble;
            if (compareTo == null)
                return false;

            // Double.Equals treats NaN as equal to NaN, so two NaN settings compare equal and
            // share a hash code.
            if (value.Equals(compareTo.value))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        #endregion
    }
}
