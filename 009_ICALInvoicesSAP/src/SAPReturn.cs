using System;
using System.Linq;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Class for holding messages returned from SAP on function calls.
    /// </summary>
    public class SAPReturn
    {
        /// <summary>
        /// Type of message: A = Abort, E = Error, I = Info, S = Success, W = Warning
        /// </summary>
        public string MessageType { get; set; }
        /// <summary>
        /// The ID of the message
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The Number of the message
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// The actual message
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Contructor for the SAPReturn class
        /// </summary>
        /// <param name="messageType">The message type (A, E, I, S, W)</param>
        /// <param name="id">The id of the message</param>
        /// <param name="number">The number of the message</param>
        /// <param name="message">The actual message</param>
        public SAPReturn(string messageType, string id, int number, string message)
        {
            // Values are stored exactly as given, with no check that the message type is one of A,
            // E, I, S or W and no trimming or null handling.
            MessageType = messageType;
            ID = id;
            Number = number;
            Message = message;
        }
    }
}
