/*
 * A COM-visible decision prompt holding its field name, the Key that responses carry, its
 * DecisionType and message text.
 */
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
    [ComVisible(true)]
    [Guid("782293F0-6696-4A3D-87E0-E7D4444FA6D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUserDecisionRequest
    {
        string FieldName { get; set; }
        string Key { get; set; }
        DecisionType Type { get; set; }
        string MessageText { get; set; }
    }
}
