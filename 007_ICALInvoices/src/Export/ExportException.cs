using ICAL.Framework;
using System;
using System.Runtime.Serialization;

namespace ICAL.Invoices.Export
{
    /// <summary>
    /// An export task could not export the document; its message tells the operator why.
    /// </summary>
    [Serializable]
    public class ExportException : ICALException
    {
	    public ExportException()
		    : base()
	    {
	    }

	    public ExportException(string message)
		    : base(message)
	    {
	    }

	    public ExportException(string message, Exception innerException)
		    : base(message, innerException)
	    {
	    }

	    protected ExportException(SerializationInfo info, StreamingContext context)
	        : base(info, context)
	    {
	    }
    }
}
