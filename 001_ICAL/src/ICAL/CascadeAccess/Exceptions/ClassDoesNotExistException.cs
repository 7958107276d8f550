/*
 * Signals that a requested CscClass was not found; the constructors follow the usual Exception
 * pattern, including the protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.Exceptions
{
    [Serializable]
    public class ClassDoesNotExistException : Exception
    {
        /// <summary>
        /// Returns this fixed text whatever message a constructor received.
        /// </summary>
        public override string Message => "CscClass does not exist";

        public ClassDoesNotExistException()
        {
        }

        public ClassDoesNotExistException(string message) : base(message)
        {
        }

        public ClassDoesNotExistException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ClassDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
