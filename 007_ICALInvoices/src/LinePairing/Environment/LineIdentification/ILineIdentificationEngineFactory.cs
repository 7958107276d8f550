/*
 * Supplies line identification engines; since Search is documented as called only once, callers
 * get another engine through NewEngine.
 */
namespace ICAL.Invoices.LinePairing.Environment.LineIdentification
{
    public interface ILineIdentificationEngineFactory
    {
        ILineIdentificationEngine NewEngine();
    }
}
