/*
 * Requests and responses share a string Key, which GetResponse looks up. Field names group
 * requests so they can be removed or checked per field.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
    /// <summary>
    ///  Use UIContext to send info and requests, and to receive user's decisions
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("E9297E7E-9120-4540-B73E-EBFF7503661C")]
    public interface IUIContext
    {
        /// <summary>
        /// FieldNames and EntryFieldName are writable by callers, unlike the message, request and
        /// validated-field members, which only have getters.
        /// </summary>
        List<string> FieldNames { get; set; }

        string EntryFieldName { get; set; }

        string[] InfoMessages { get; }
        IUserDecisionRequest[] DecisionRequests { get; }
        List<string> ValidatedFields { get; }
        void AddInfoMessage(string message);
        /// <summary>
        /// Returns a bool, unlike AddInfoMessage and AddDecisionResponse, so callers can tell
        /// whether the request was taken.
        /// </summary>
        bool AddDecisionRequest(IUserDecisionRequest request);
        void AddDecisionResponse(IUserDecisionResponse response);
        IUserDecisionResponse GetResponse(string key);
        void RemoveDecisionRequestsForField(string fieldName);
        bool IsResponsePending(string fieldName);
    }
}
