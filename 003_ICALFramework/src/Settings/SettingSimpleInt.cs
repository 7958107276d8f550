/*
 * Wraps a fixed int as a simple setting that always reports a value and converts it on request to
 * other primitive types, rethrowing conversion failures as InvalidCastException. Equality and
 * hashing follow the stored number.
 */
using System;

namespace ICAL.Framework.Settings {
    public class SettingSimpleInt : ISettingSimple {
        private int value;

        public bool HasValue {
            get { return true; }
        }

        public SettingSimpleInt(int setting) {
            value = setting;
        }

        /// <summary>
        /// Values outside 0 to 255, such as 300 or -1, make Convert.ToByte overflow, which surfaces
        /// as InvalidCastException.
        /// </summary>
        public byte GetByteValue() {
            try {
                return Convert.ToByte(value);
            }
            catch {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Byte type.");
            }
        }

        public int GetIntValue() {
            return value;
        }

        public long GetLongValue() {
            return value;
        }

        public double GetDoubleValue() {
            return value;
        }

        /// <summary>
        /// Only positive numbers give true; zero and negatives, such as -5, give false.
        /// </summary>
        public bool GetBooleanValue() {
            return value > 0 ? true : false;
        }

        /// <summary>
        /// Negative values and values above 65535 overflow Convert.ToChar and surface as
        /// InvalidCastException.
        /// </summary>
        public char GetCharValue() {
            try {
                return Convert.ToChar(value);
            }
            catch {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to Char type.");
            }
        }

        public string GetStringValue() {
            try {
                return Convert.ToString(value);
            }
            catch {
                throw new InvalidCastException("The value of SettingSimple cannot be cast to String type.");
            }
        }

        public object GetValue() {
            return value;
        }

        /// <summary>
        /// Only another SettingSimpleInt can match; null or another ISettingSimple type holding the
        /// same number compares unequal.
        /// </summary>
        public override bool Equals(object obj) {
            var setting = obj as SettingSimpleInt;
            if (setting == null) {
                return false;
            }
            if (value.Equals(setting.value)) {
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            return value.GetHashCode();
        }
    }
}
