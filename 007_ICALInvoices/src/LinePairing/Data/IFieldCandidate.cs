/*
 * Describes one candidate value for a field: its text, page number and location.
 */
using ICAL.ComponentAccess;

namespace ICAL.Invoices.LinePairing.Data
{
    public interface IFieldCandidate
    {
        Location Location { get; }
        int PageNo { get; }
        string Text { get; }
    }
}
