using ICAL.Invoices.Data;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment.LineIdentification
{
    /// <summary>
    /// For fuzzy matching of goods receipt lines
    /// </summary>
    public interface ILineIdentificationEngine
    {
        /// <summary>
        /// Lines must all be added before Search, which may run only once.
        /// </summary>
        void Add(POLine line);
                
        /// <summary>
        /// Search for lines
        /// Called once only!
        /// </summary>
        /// <param name="description">Text of the third party line</param>
        /// <returns>A list of lines that can be matched to the description</returns>
        List<LineIdentificationResult> Search(string description);

        /// <summary>
        /// Count of the lines added that are empty.
        /// </summary>
        int NumEmptyLines { get; }

        /// <summary>
        /// Ends the engine's use; call it once searching is done.
        /// </summary>
        void Close();
    }
}
