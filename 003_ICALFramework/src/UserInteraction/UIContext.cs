using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
	/// <summary>
	/// Represents user-interaction context (identified by correspondence ID) used when asking requesting for user decisions.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IUIContext))]
	[Guid("0F6FC5C0-BE5E-471E-83FC-ECCE93DE609F")]
	public class UIContext : IUIContext
	{
		/// <summary>
		/// Duplicate messages are never stored; see AddInfoMessage.
		/// </summary>
		private List<string> infoMessages = new List<string>();
		private List<IUserDecisionRequest> decisionRequests = new List<IUserDecisionRequest>();
		private Dictionary<string, IUserDecisionResponse> decisionResponses = new Dictionary<string, IUserDecisionResponse>();

		/// <summary>
		/// List of input form fields.
		/// </summary>
		public List<string> FieldNames { get; set; }

		/// <summary>
		/// Only ever created empty here; callers fill it through the getter.
		/// </summary>
		public List<string> ValidatedFields { get; } = new List<string>();

		/// <summary>
		/// Field name that will receive information that came from an entry point, 
		/// and which does not belong to any specific input field (i.e. EntryQueryString
		/// is usualy received directly from the outside and not via any input field).
		/// </summary>
		public string EntryFieldName { get; set; }

		/// <summary>
		/// Info messages to be displayed to the user.
		/// </summary>
		public String[] InfoMessages
		{
			get
			{
				// Returns a copy, so callers cannot change the stored list through the array.
				return infoMessages.ToArray();
			}
		}

		/// <summary>
		/// Decisions requested from the user.
		/// </summary>
		public IUserDecisionRequest[] DecisionRequests
		{
			get
			{
				return decisionRequests.ToArray();
			}
		}

		/// <summary>
		/// Sets an info message for the given UI context (discarded when context is cleared).
		/// </summary>
		/// <param name="message">Info message.</param>
		public void AddInfoMessage(string message)
		{
			if (!infoMessages.Contains(message))
			{
				infoMessages.Add(message);
			}
		}

		/// <summary>
		/// Sets a user decision request for the given UI context on a certain operation (request is discarded when context is cleared).
		/// Only one request per field can be active at one time. So if a request is already defined for the field specified in the
		/// given request, then the new request overwrites the old one for the same field.
		/// </summary>
		/// <param name="request">Request to be set.</param>
		/// <returns>True if the new request was added. False if it overwrote an earlier request.</returns>
		public Boolean AddDecisionRequest(IUserDecisionRequest request)
		{
			// A request with the same key is always replaced, whatever its field.
			IUserDecisionRequest dup = decisionRequests.Find(delegate (IUserDecisionRequest r) { return r.Key == request.Key; });
			if (dup != null)
			{
				decisionRequests.Remove(dup);
			}

			// After removing a same-key request, the new one is added; if another request for
			// its field remains, that request is replaced and false is returned.
			if (decisionRequests.Find(delegate (IUserDecisionRequest r) { return r.FieldName == request.FieldName; }) == null)
			{
				decisionRequests.Add(request);
				return true;
			}
			RemoveDecisionRequestsForField(request.FieldName);
			decisionRequests.Add(request);
			return false;
		}

		/// <summary>
		/// Removes a user decision request at the specified index in the list of requests.
		/// </summary>
		/// <param name="index">Index.</param>
		public void RemoveDecisionRequestAt(int index)
		{
			// Throws ArgumentOutOfRangeException when the index is outside the list.
			decisionRequests.RemoveAt(index);
		}

		/// <summary>
		/// Removes all user decision requests asked on a certain input field.
		/// </summary>
		/// <param name="fieldName">Name of the field on which the requests were asked.</param>
		public void RemoveDecisionRequestsForField(String fieldName)
		{
			decisionRequests.RemoveAll(delegate (IUserDecisionRequest r) { return r.FieldName == fieldName; });
		}

		/// <summary>
		/// Adds a user decision response to the UIContext.
		/// </summary>
		/// <param name="response">Response being added.</param>
		public void AddDecisionResponse(IUserDecisionResponse response)
		{
			// A later response with the same key replaces the earlier one.
			decisionResponses[response.Key] = response;
		}

        /// <summary>
        /// Gets a user decision response with the given key.
        /// </summary>
        /// <param name="key">Response to be returned.</param>
        /// <returns>Returns response for the given key, or null if no response found.</returns>
        public IUserDecisionResponse GetResponse(string key)
        {
            if (!decisionResponses.ContainsKey(key))
            {
                return null;
            }

            return decisionResponses[key];
        }

        /// <summary>
        /// Checks if any of the requests made on the specified field is still awaiting for a user response.
        /// </summary>
        /// <param name="fieldName">Field name.</param>
        /// <returns>true if there is a pending response, false otherwise.</returns>
        public bool IsResponsePending(string fieldName)
		{
			Int32 pendingCount = 0;
			Int32 allCount = 0;
			// Walks over a copy of the requests.
			foreach (IUserDecisionRequest req in this.DecisionRequests)
			{
				if (req.FieldName == fieldName)
				{
					allCount++;
					// Despite its name, pendingCount counts requests that already have a response.
					if (this.GetResponse(req.Key) != null)
					{
						pendingCount++;
					}
				}
			}
			// True only when the field has at least one request and none of them has been
			// answered; a field with no requests is not pending.
			return (allCount > 0 && pendingCount == 0);
		}
	}
}
