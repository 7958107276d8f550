/*
 * Signals that a CscXDocField expected to hold a table holds another type; the constructors pass
 * their message and inner exception straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.Exceptions
{
    [Serializable]
    public class FieldIsNotTypeTableException : Exception
    {
        /// <summary>
        /// Reading Message gives this fixed text, not any message given to a constructor.
        /// </summary>
        public override string Message => "CscXDocField is not of type table";

        public FieldIsNotTypeTableException()
        {
        }

        public FieldIsNotTypeTableException(string message) : base(message)
        {
        }

        public FieldIsNotTypeTableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FieldIsNotTypeTableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
