/*
 * Defines a serializable exception deriving from ICALException whose four constructors only
 * forward to the base; UserDataLookup.GetUserData raises it to wrap a DbException, keeping the
 * original as inner exception.
 */
using System;
using System.Runtime.Serialization;
using ICAL.Framework;

namespace ICAL.Invoices.Component
{
    [Serializable]
    public class RepositoryLookupException : ICALException
    {
        public RepositoryLookupException(string message) : base(message)
        {

        }

        public RepositoryLookupException(string message, Exception innerException) : base(message, innerException)
        {
 
        }

        public RepositoryLookupException() : base()
        {

        }

        protected RepositoryLookupException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
