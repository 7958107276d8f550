/*
 * Checks the alternate payee against the vendor's permitted payees, fills or clears the field and
 * its AlternatePayeeAddress, and in the verifier may ask the user through a decision request. The
 * check runs only when the AlternatePayee setting is active, VND CheckForAlternatePayees is on, a
 * vendor is set without a site, and the vendor was not set to valid; otherwise the field is just
 * valid. The vendor's PermittedPayee string decides every later branch. Queuing a decision request
 * ends the call early; otherwise field settings and the optional user exit run last.
 */
using System.Collections.Generic;

using ICAL.Framework.Util;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;

using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;
using VendorUtils = ICAL.Invoices.Util.VendorUtils;
using TextMessageLookup = ICAL.Invoices.Util.TextMessageLookup;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class AlternatePayeeValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
	{
		/// <summary>
		/// Key shared by the decision request, the response lookup and ClearDecisionResponse, so
		/// all three refer to the same pending question.
		/// </summary>
		public const string KeyEnterAlternatePayee = "EnterAlternatePayee";

		/// <summary>
		/// Info messages from the INF section; numbers 6 and 7 are used below, each with an English
		/// default.
		/// </summary>
		private TextMessageLookup infoMessageLookup;

		public AlternatePayeeValidate (ProjectContext ctx)
			: base (ctx)
		{
			vendorUtils = new VendorUtils (Settings);
			infoMessageLookup = new TextMessageLookup (ctx.Settings, "INF", ctx.ProjectData, true);
		}

		public override void PreValidate (IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate (workdoc, field, ref valid, true, false);
		}

		/// <summary>
		/// Returns true when every entry of fieldNames appears in allowedFieldNames, compared
		/// exactly; an empty list also returns true. For ["VendorID","AlternatePayee"] the result
		/// is true, for ["VendorID","Currency"] it is false.
		/// </summary>
		private static bool ContainsOnly (List<string> fieldNames, params string[] allowedFieldNames)
		{
			foreach (var fieldName in fieldNames)
			{
				var found = false;
				foreach (var name in allowedFieldNames)
				{
					if (name == fieldName)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					return false;
				}
			}

			return true;
		}

		public void Validate (IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);

			ClearPendingRequests (field, uiContext);

			var altPayeeFieldSettings = ctx.FieldSettingsLookup.GetFieldSettings ("AlternatePayee");

			// check for alternate payee
			if (altPayeeFieldSettings != null && altPayeeFieldSettings.Active &&
				Settings.GetBooleanSetting ("VND", "CheckForAlternatePayees", false) &&
				!string.IsNullOrEmpty (invDoc.GetFieldValue ("VendorID")) &&
				string.IsNullOrEmpty (invDoc.GetFieldValue ("SiteID")) && !invDoc.IsSetVendorToValid)
			{
				Component.IAddressSearchField vendorAddressFields = ctx.VendorAddressFieldFactory.GetAddressSearchField (
					invDoc.Workdoc);
				
				Data.VendorAddress vendor = vendorAddressFields == null ? null :
					vendorAddressFields.GetAddress (invDoc.VendorKey);
				
				string validAlternateVendorsString = vendor == null ? null : vendor.PermittedPayee;

				// vendor is null when the search field is missing or has no entry for VendorKey;
				// both cases are handled like an empty permitted list.
				if (vendor == null || string.IsNullOrEmpty (validAlternateVendorsString))
				{
					// vendor has no permitted alternate payees (any payee is OK)
					if (!string.IsNullOrEmpty (field.Text) && ctx.ProjectData.IsVerifier)
					{
						// In the verifier a typed payee is removed together with its address, and
						// the info message naming the vendor is only shown when a UI context
						// exists.
						if (uiContext != null)
						{
							var text = infoMessageLookup.GetText (6,
								"Alternate payee removed in favour of vendor [VEN] because it has no valid alternate payees");
							text = text.Replace ("[VEN]", vendorUtils.AdjustVendorID (invDoc.VendorKey, false, false));

							uiContext.AddInfoMessage (text);
						}

						field.Text = "";
						invDoc.VendorAddressField.SetAddress (null, "AlternatePayeeAddress");
					}

					valid = true;
					invDoc.GetField ("AlternatePayee").Valid = true;
					field.ErrorDescription = "";
					ClearDecisionResponse (invDoc, KeyEnterAlternatePayee);
				}
				else // vendor has permitted alternate payees
				{
					// Only outside the verifier is an empty field prefilled: the first address
					// whose adjusted ID is in the permitted list is written in and the loop stops.
					// vendor being non-null here implies vendorAddressFields is non-null.
					if (string.IsNullOrEmpty (field.Text) && !ctx.ProjectData.IsVerifier)
					{
						// value is empty and we're not a verifier. For added users more comfort, in some cases we
						// can set the alternative according to permitted payees list

						// try to find valid alt vendor
						for (var i = 0 ; i < vendorAddressFields.Count ; i++)
						{
							Data.VendorAddress address = vendorAddressFields.GetAddress (i);
							var altVendorKey = address == null ? null : 
								vendorUtils.AdjustVendorID (address.ID, false, false);
							
							if (!string.IsNullOrEmpty (altVendorKey))
							{
								// alt vendor is useful?
								if (StringUtils.IsValueInList (validAlternateVendorsString, altVendorKey))
								{
									// fill in first valid alternate payee as default.
									// validation handles the details
									field.Text = altVendorKey;
									break;
								}
							}
						}
					}

					// Still empty after the prefill attempt: the payee address is cleared. Outside
					// the verifier this is error 181; in the verifier a user decision decides.
					if (string.IsNullOrEmpty (field.Text))
					{
						// value is empty
						invDoc.VendorAddressField.SetAddress (null, "AlternatePayeeAddress");

						if (!ctx.ProjectData.IsVerifier)
						{
							valid = false;
							field.Valid = false;
							field.ErrorDescription = GetErrorMessage (181,
								"The vendor requires you to enter an alternate payee");
						}
						else if (uiContext != null)
						{
							// True when no answer for the key is known yet and the fields being
							// validated are a single field or only the vendor and alternate payee
							// fields.
							var triggerDecisionRequest =
								uiContext.GetResponse (KeyEnterAlternatePayee) == null &&
								uiContext.FieldNames != null &&
								(uiContext.FieldNames.Count == 1 ||
									ContainsOnly (uiContext.FieldNames,"AlternatePayee", "VendorID", "AlternatePayeeAddress"));

							var response = GetDecisionResponse (invDoc, uiContext,
								KeyEnterAlternatePayee, invDoc.VendorKey);
							// A stored answer is used unless it is an acceptance while a new
							// request would be triggered. Accepted keeps the field invalid with
							// 181, and declined lets it pass. With no usable answer, a new request
							// is queued.
							if (response != null && !(response.Accepted && triggerDecisionRequest))
							{
								if (response.Accepted)
								{
									valid = false;
									field.Valid = false;
									field.ErrorDescription = GetErrorMessage (181,
										"The vendor requires you to enter an alternate payee");
								}
								else
								{
									valid = true;
									field.ErrorDescription = "";
									field.Valid = true;
								}
							}
							else
							{
								var text = infoMessageLookup.GetText (7,
									"The vendor [VEN] requires you to enter an alternate payee");
								text = text.Replace ("[VEN]",
									string.IsNullOrEmpty (vendor.ExternalID) ? vendorUtils.AdjustVendorID (
										invDoc.VendorKey, false, false) : vendor.ExternalID);

								uiContext.AddDecisionRequest (new UserDecisionRequest
								{
									Key = KeyEnterAlternatePayee,
									FieldName = ctx.FieldNameMapping.GetExternalName ("AlternatePayee", false),
									MessageText = text
								});
								// Returning here skips field settings and the user exit, leaving
								// valid as the caller passed it until the user answers.
								return;
							}
						}
					}
					else
					{
						// field is not null, check if alternate id is valid
						var vendorID = vendorUtils.AdjustVendorID (field.Text, true, false);
						// The address lookup uses the adjusted ID, while the permitted-list check
						// below compares the text as typed.
						var address = vendorAddressFields == null ? null :
							vendorAddressFields.GetAddress (vendorID);
						
						invDoc.VendorAddressField.SetAddress (address, "AlternatePayeeAddress");
						
						if (!StringUtils.IsValueInList (validAlternateVendorsString, field.Text))
						{
							valid = false;
							field.Valid = false;
							field.ErrorDescription = GetErrorMessage (182,
								"%ALT is not a valid alternate payee for %VEN").Replace ("%ALT",
								field.Text).Replace ("%VEN", invDoc.GetField ("VendorID").Text);
						}
					}
				}
			}
			else
			{
				valid = true;
			}

			ValidateWithFieldSettings (field, invDoc, ref valid);

			if (ctx.UserExits.AlternatePayeeValidate != null)
			{
				ctx.UserExits.AlternatePayeeValidate (field, workdoc, ref valid);
			}
		}
	}
}
