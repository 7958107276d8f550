/*
 * Defines a serializable exception type for the framework, with the standard message,
 * inner-exception and deserialization constructors, each passing straight to Exception.
 */
using System;

namespace ICAL.Framework
{
    [Serializable]
    public class ICALException : Exception
    {
        public ICALException() { }
        public ICALException(string message) : base(message) { }
        public ICALException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Used when deserializing; the base constructor restores the message and inner exception
        /// from the serialized data.
        /// </summary>
        protected ICALException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
