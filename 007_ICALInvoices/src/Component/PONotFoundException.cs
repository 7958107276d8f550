/*
 * Defines a serializable exception type deriving from ICALException, with message,
 * message-plus-inner-exception, parameterless and serialization constructors, each passing its
 * arguments straight to the base class.
 */
using System;
using System.Runtime.Serialization;
using ICAL.Framework;

namespace ICAL.Invoices.Component
{
    [Serializable]
    public class PONotFoundException : ICALException
    {
        public PONotFoundException(string message) : base(message)
        {

        }

        public PONotFoundException(string message, Exception innerException) : base(message, innerException)
        {
 
        }

        public PONotFoundException() : base()
        {

        }

        protected PONotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
