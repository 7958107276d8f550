/*
 * Holds a fixed bool and answers every typed getter by converting it through System.Convert, so
 * true becomes 1, 1L, 1.0 or "True" and false becomes 0, 0L, 0.0 or "False". Conversion failures
 * are rethrown as InvalidCastException. HasValue is always true because a bool cannot be absent.
 * Equality matches only another SettingSimpleBool holding the same bool, never a SettingSimple
 * holding the text "True".
 */
using System;

namespace ICAL.Framework.Settings
{
    public class SettingSimpleBool : ISettingSimple
    {
        private bool value;

        public bool HasValue
        {
            get
            {
                return true;
            }
        }

        public SettingSimpleBool(bool setting)
        {
            value = setting;
        }

        #region ISettingSimple Members

        public Byte GetByteValue()
        {
            try
            {
                // Convert.ToByte maps true to 1 and false to 0; the catch only rewraps an
                // exception as InvalidCastException.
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
            return value;
        }

        public char GetCharValue()
        {
            try
            {
                // Convert.ToChar does not accept a bool, so this always ends in the
                // InvalidCastException below.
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
                // Yields "True" or "False" with a capital first letter, text that
                // SettingSimple.GetBooleanValue would parse back.
                return Convert.ToString(value);
            }
            catch
            {
                throw new InvalidCastException("Value cannot be null.");
            }
        }

        public Object GetValue()
        {
            // Returns the bool boxed as an object, so callers must unbox it to bool rather than
            // read it as text.
            return value;
        }

        public override bool Equals(Object obj)
        {
            SettingSimpleBool compareTo = obj as SettingSimpleBool;
            if (compareTo == null)
                return false;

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
