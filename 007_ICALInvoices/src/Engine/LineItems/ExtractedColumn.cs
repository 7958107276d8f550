/*
 * Tracks a column's horizontal position as the running integer average of the centre points of the
 * values added to it.
 */
namespace ICAL.Invoices.Engine.LineItems
{
    internal class ExtractedColumn
    {
        private int position;
        private int sumPositions;
        private int defaultPosition;
        private int numValues;

        internal ExtractedColumn(int defaultPos = 0)
        {
            defaultPosition = defaultPos;
        }

        internal void Add(ICAL.ComponentAccess.ICandidate value)
        {
            if (!(value is null))
            {
                ++numValues;
                // Null values are skipped; e.g. Left 100, Width 40 gives centre 120, and a second
                // centre of 140 makes the position 130.
                sumPositions = sumPositions + (value.Left + (value.Width/2) );
                position = sumPositions / numValues;
            }
        }

        internal int Position
        {
            get
            {
                return position;
            }
        }
    }
}
