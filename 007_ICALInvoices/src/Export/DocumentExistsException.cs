using ICAL.Framework;
using System;
using System.Runtime.Serialization;

namespace ICAL.Invoices.Export
{
    /// <summary>
    /// Thrown if document was already exported earlier.
    /// </summary>
    [Serializable]
    public class DocumentExistsException : ICALException
    {
	    /// <summary>
	    /// Initializes a new instance.
	    /// </summary>
	    public DocumentExistsException()
		    : base()
	    {
	    }

	    /// <summary>
	    /// Initializes a new instance.
	    /// </summary>
	    /// <param name="message">Exception message.</param>
	    public DocumentExistsException(string message)
		    : base(message)
	    {
	    }

	    /// <summary>
	    /// Initializes a new instance.
	    /// </summary>
	    /// <param name="message">Exception message.</param>
	    /// <param name="innerException">Inner exception.</param>
	    public DocumentExistsException(string message, Exception innerException)
		    : base(message, innerException)
	    {
	    }

	    /// <summary>
	    /// A [Serializable] exception needs this constructor so its state can be rebuilt when it is
	    /// deserialized, for example when thrown across an AppDomain boundary.
	    /// </summary>
	    protected DocumentExistsException(SerializationInfo info, StreamingContext context)
	        : base(info, context)
	    {
	    }
    }
}
