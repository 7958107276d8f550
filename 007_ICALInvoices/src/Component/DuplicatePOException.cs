/*
 * Exception type derived from ICALException that adds no members of its own; each of its four
 * constructors passes its arguments straight to the matching base constructor.
 */
using ICAL.Framework;
using System;
using System.Runtime.Serialization;

namespace ICAL.Invoices.Component
{
    [Serializable()]
    public class DuplicatePOException : ICALException
    {
        public DuplicatePOException()
            : base()
        {
        }

        public DuplicatePOException(String message)
            : base(message)
        {
        }

        public DuplicatePOException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed to rebuild instances of this type during deserialization.
        /// </summary>
        protected DuplicatePOException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
