/*
 * Raised when a locator does not point to a table or points to a table with no rows; both cases
 * share this one exception type.
 */
using System;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.Exceptions
{
    [Serializable]
    public class LocatorNotOfTypeTableException : Exception
    {
        public override string Message => "Locator is not of type table or the table contains no row.";

        public LocatorNotOfTypeTableException()
        {
        }

        public LocatorNotOfTypeTableException(string message) : base(message)
        {
        }

        public LocatorNotOfTypeTableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which goes with the Serializable attribute.
        /// </summary>
        protected LocatorNotOfTypeTableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
