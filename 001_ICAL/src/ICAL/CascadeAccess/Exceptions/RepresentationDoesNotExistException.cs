/*
 * Signals that no representation exists; the class adds no state and only forwards its constructor
 * arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.Exceptions
{
    [Serializable]
    public class RepresentationDoesNotExistException : Exception
    {
        public override string Message => "There is no representation";

        public RepresentationDoesNotExistException()
        {
        }

        public RepresentationDoesNotExistException(string message) : base(message)
        {
        }

        /// <summary>
        /// This overload keeps the lower-level error as InnerException, while Message still returns
        /// the fixed text.
        /// </summary>
        public RepresentationDoesNotExistException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RepresentationDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
