/*
 * Immutable pair of a POLine and the float score given to it. Both values are set only by the
 * constructor, because the setters are private.
 */
using ICAL.Invoices.Data;

namespace ICAL.Invoices.LinePairing.Environment.LineIdentification
{
    public class LineIdentificationResult
    {
        public float Score { get; private set; }

        public POLine Line { get; private set; }

        public LineIdentificationResult(float score, POLine line)
        {
            Score = score;
            Line = line;
        }
    }
}
