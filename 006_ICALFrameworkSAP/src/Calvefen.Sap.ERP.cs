/*
 * Declares an exception type derived from ICALException whose two constructors pass a message, and
 * optionally an inner exception, to the base constructors.
 */
using System;

namespace ICAL.Framework.SAP
{
    public class SAPConfigurationParameterMissingException : ICALException
    {
        public SAPConfigurationParameterMissingException(string message) : base(message)
        {
        }

        public SAPConfigurationParameterMissingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
