/*
 * Holds one named string value together with a prefix and a flag that records whether the value
 * has changed.
 */
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    internal class StorageField
    {
        public string Name
        {
            get { return this.name; }
        }
        public string Value
        {
            get
            {
                return this.value;
            }
            // null and "" are treated as equal, so switching between them does not set the flag.
            // Once set, the flag is never cleared by this class.
            set
            {
                var a = this.value;
                var b = value;

                if (a == null)
                    a = "";
                if (b == null)
                    b = "";

                if (a != b)
                {
                    this.value = value;
                    this.modified = true;
                }
            }
        }
        public bool Modified
        {
            get { return modified; }
        }
        public string Prefix
        {
            get { return prefix; }
        }

        /// <summary>
        /// The prefix argument always replaces the field's initial value, including when null is
        /// passed.
        /// </summary>
        public StorageField(string prefix, string name, string value, bool modified)
        {
            this.name = name;
            this.value = value;
            this.prefix = prefix;
            this.modified = modified;
        }

        private string name;
        private string value;
        private bool modified;
        private string prefix = "XValue.";
    }
}
