using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
    /// <summary>
    /// COM-visible: the numeric values are part of the COM contract, so keep the member order.
    /// </summary>
    [ComVisible(true)]
    [Guid("4E2B38E0-FEC0-4BCA-ADDC-81D33ADE1533")]
    public enum DecisionType
    {
        YesNo,
        OkCancel
    }
}
