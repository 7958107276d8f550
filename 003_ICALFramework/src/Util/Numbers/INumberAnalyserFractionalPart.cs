/*
 * The first builder step: each method fixes how fractional digits are accepted and returns the
 * integer-part step. That step then sets thousands separators before Create yields a rule.
 */
namespace ICAL.Framework.Util.Numbers
{
    public interface INumberAnalyserFractionalPart
    {
        INumberAnalyserIntegerPart FractionalPartLengthAny(bool noFractionalPossible = true);

        INumberAnalyserIntegerPart FractionalPartLengthExactly(params int[] fractionalLengths);

        INumberAnalyserIntegerPart AdmitNoDecimals(bool anyWay, params int[] fractionalLengths);

        INumberAnalyserIntegerPart AdmitInteger();

        INumberAnalyserIntegerPart AdmitIntegerWithEndedSeparator();
    }
}
