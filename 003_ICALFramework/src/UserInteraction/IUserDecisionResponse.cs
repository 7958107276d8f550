/*
 * A COM-visible answer to a decision request, matched by Key, with Accepted holding the choice.
 */
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
    [ComVisible(true)]
    [Guid("324D0C14-8379-4D71-8A4D-6927FF970C22")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUserDecisionResponse
    {
        string Key { get; set; }
        bool Accepted { get; set; }
    }
}
