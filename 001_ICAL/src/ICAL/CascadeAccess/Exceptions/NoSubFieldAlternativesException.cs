/*
 * Signals that a list of sub fields cannot be worked out because no alternative was supplied;
 * otherwise this is a standard Exception subclass.
 */
using System;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.Exceptions
{
    [Serializable]
    public class NoSubFieldAlternativesException : Exception
    {
        /// <summary>
        /// Message is overridden with fixed text, so text passed to the message constructors does
        /// not come back through this property.
        /// </summary>
        public override string Message => "There need to be at least one alternative in order to determine the list of sub fields";

        public NoSubFieldAlternativesException()
        {
        }

        public NoSubFieldAlternativesException(string message) : base(message)
        {
        }

        public NoSubFieldAlternativesException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NoSubFieldAlternativesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
