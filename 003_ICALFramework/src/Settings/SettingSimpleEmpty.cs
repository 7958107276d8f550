/*
 * Stands for a missing setting. HasValue is false, and every typed getter returns a neutral
 * default (0, 0.0, false, a space or "") instead of throwing, while GetValue returns null. All
 * instances are equal to one another and share one hash code, since the stored text is always the
 * empty string.
 */
using System;

namespace ICAL.Framework.Settings
{
    public class SettingSimpleEmpty : ISettingSimple
    {
        private String value;
        public SettingSimpleEmpty()
        {
            value = "";
        }

        public bool HasValue
        {
            get
            {
                return false;
            }
        }

        #region ISettingSimple Members

        public Byte GetByteValue()
        {
            return 0;
        }

        public Int32 GetIntValue()
        {
            return 0;
        }

        public Int64 GetLongValue()
        {
            return 0;
        }

        public double GetDoubleValue()
        {
            return 0.0;
        }

        public Boolean GetBooleanValue()
        {
            return false;
        }

        public char GetCharValue()
        {
            // The default char is a space rather than '\0'.
            return ' ';
        }

        public string GetStringValue()
        {
            return "";
        }

        /// <summary>
        /// Returns null rather than "", unlike GetStringValue, so callers of GetValue must handle
        /// null.
        /// </summary>
        public Object GetValue()
        {
            return null;
        }

        public override bool Equals(Object obj)
        {
            SettingSimpleEmpty compareTo = obj as SettingSimpleEmpty;
            if (compareTo == null)
                return false;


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
            return value.GetHashCode();
        }

        #endregion
    }
}
