/*
 * Validates the invoice currency in one of two ways. For Invoices or Generic documents outside the
 * verifier, it uses the document data's inbound-currency flag. When enabled, it also runs an
 * extended check that accepts the currency if it matches a global list, the vendor, the vendor's
 * country, the company code or the company's country. In the verifier or other document classes, a
 * non-empty value is mapped to an ISO code, written back and checked for existence. Field settings
 * run afterwards, and the verifier then revalidates the line items.
 */
using System;

using ICAL.Framework.Util;
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class CurrencyValidate : TextFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public CurrencyValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, true, false);
		}
		

		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);
			// Class names are compared upper-cased, so "invoices" and "INVOICES" both match.
			if ((workdoc.DocClassName.ToUpper() == DocumentClassNames.Invoices.ToUpper() ||
				workdoc.DocClassName.ToUpper() == DocumentClassNames.Generic.ToUpper()) &&
				!ctx.ProjectData.IsVerifier)
			{
				var documentData = ctx.GetDocumentData(workdoc);
				// An invalid inbound currency takes precedence, and the extended check is then
				// skipped.
				if (documentData.CurrencyInvalid)
				{
					valid = false;
					invDoc.GetField("Currency").Valid = false;
					invDoc.GetField("Currency").ErrorDescription = GetErrorMessage(220,
						"The inbound currency is not valid");
				}
				else if (Settings.GetBooleanSetting("CUR", "ActivateExtendedValidation", false) &&
                         !string.IsNullOrEmpty(field.Text))
                {
                    var currencyError = string.Empty;
					if (!ExtendedCurrencyCheckOK(invDoc, ref currencyError))
					{
						valid = false;
						invDoc.GetField("Currency").Valid = false;
						field.ErrorDescription = currencyError;
					}
				}
			}
			else if (!string.IsNullOrEmpty (field.Text))
			{
				// The mapped ISO code replaces the typed text before the existence check, so the
				// field keeps the mapped form even when the check fails.
				field.Text = ctx.ISOCodeLookup.GetISOCode (field.Text, "CUR");
                
                try
                {
					var val = field.Text;
					valid = ctx.CurrencyChecker.Exists (ref val);
					if (!valid)
					{
						field.Valid = false;
						field.ErrorDescription = GetErrorMessage (32,
							"This value does not exist or is not allowed");
					}
					else
					{
						field.Valid = true;
						field.ErrorDescription = "";
					}
				}
				catch (Framework.ICALException e)
				{
					field.Valid = false;
					valid = false;
					field.ErrorDescription = e.Message;
					Log.Error ("Currency Validate: " + e.Message);
				}
			}
            ValidateWithFieldSettings (field, invDoc, ref valid);

			// Only in the verifier are the line items revalidated after the currency check.
			if (ctx.ProjectData.IsVerifier) Validate(invDoc, "LineItems", uiContext, false);
		}


		/// <summary>
		/// Returns true at the first match, and otherwise false with currencyError set. The steps
		/// run in this order: global list, vendor currency, vendor country currency, company code
		/// currency, company country currency. Example: an EUR invoice from a USD vendor in a USD
		/// country, with company code currency EUR, passes at the company step.
		/// </summary>
		private bool ExtendedCurrencyCheckOK(InvoiceDocument invDoc, ref string currencyError)
		{
			var currencyOk = true;
			currencyError = "";

			var invCurrency = invDoc.GetField("Currency").Text;

			var globalCurrencies = Settings.GetStringSetting ("CUR", "GlobalCurrencies", null);

			var vendor = GetVendorAddress(invDoc);

			if (StringUtils.IsValueInList(globalCurrencies, invCurrency))
			{
				return currencyOk;
			}

			if (vendor != null && invCurrency == vendor.Currency)
			{
				return currencyOk;
			}

			var country = GetVendorCountry (invDoc);

			// A known vendor without a country is error 141; when there is no vendor, the country
			// lookup still runs.
			if (vendor != null && String.IsNullOrEmpty(country))
			{
				currencyOk = false;
				currencyError = GetErrorMessage (141, "Vendor does not exist on database") + ": " + vendor.ID;
				
				Log.Error(currencyError);
				return currencyOk;
			}

			var localCurrency = GetCountryCurrency (country, ref currencyError);
			
			// currencyError has already been set inside GetCountryCurrency.
			if(String.IsNullOrEmpty(localCurrency))
			{
				currencyOk = false;
				return currencyOk;
			}

			if (localCurrency == invCurrency)
			{
				return currencyOk;
			}

			// Past this point the vendor side has not matched, so a company code is required.
			if (String.IsNullOrEmpty(invDoc.GetField("CompanyCode").Text))
			{
				currencyOk = false;
				currencyError = GetErrorMessage (144, "Vendor Currency does not match Invoice Currency, but no Company Code found");
				return currencyOk;
			}
			
			var companyData = ctx.CompanyDataLookup.GetCompanyData (invDoc.GetField ("CompanyCode").Text);

			// A returned record with an empty code counts as unknown (145). If the lookup returns
			// null, every company step is skipped and the check ends with 147.
			if (companyData != null && string.IsNullOrEmpty (companyData.CompanyCode))
			{
				currencyOk = false;
				currencyError = GetErrorMessage (145, "Company Code does not exist on database") + ": " +
								invDoc.GetField ("CompanyCode").Text;
				Log.Error (currencyError);
				return currencyOk;
			}

			if (companyData != null && (companyData.Curr == invCurrency))
			{
				return currencyOk;
			}

			if (companyData != null && String.IsNullOrEmpty(companyData.Country))
			{
				currencyOk = false;
				currencyError = GetErrorMessage (146, "Home Country is not specified for Company Code") + ": " +
								invDoc.GetField ("CompanyCode").Text;
				Log.Error (currencyError);
				return currencyOk;
			}

			// If Company Code does not return a valid country, then we are not able to do extended currency validation. It is possible that time has passed between
                        // the invoice was made and its arrival in Invoice Capture. In that time a Company Code may have been deleted and therefore return a valid Company Code, but not a valid country.
                        // In that case we let it pass and do not perform extended currency validation.
			if(companyData != null && !String.IsNullOrEmpty (companyData.Country))
			{
				// The company's home country is turned into its currency with the same lookup used
				// for the vendor country.
				localCurrency = GetCountryCurrency (companyData.Country, ref currencyError);
			
				if(String.IsNullOrEmpty(localCurrency))
				{
					currencyOk = false;
					return currencyOk;
				}

				if (localCurrency == invCurrency)
				{
					return currencyOk;
				}
			}

			// Reached when nothing matched, including when no company data was found.
			currencyOk = false;
			currencyError = GetErrorMessage (147, "Invoice Currency does not match any of Home, Vendor or Company Code countries");
                
            Log.Error (currencyError);
			return currencyOk;
		}


		/// <summary>
		/// Method for getting standard currency of supplied country currency.
		/// </summary>
		/// <param name="country">The country code</param>
		/// <param name="currencyError">out: Representative error message, if an error occurs</param>
		/// <returns>The associated currency or null if an error occurs</returns>
		private string GetCountryCurrency(string country, ref string currencyError)
		{
			try
			{
				var countryData = ctx.CountryDataLookup.GetCountryData(country);

				if (countryData == null || String.IsNullOrEmpty (countryData.Country))
				{
					currencyError = GetErrorMessage (142, "Country does not exist on database") + ": " + country;
					Log.Error (currencyError);
					return null;
				}
				if (String.IsNullOrEmpty (countryData.Currency))
				{
					currencyError = GetErrorMessage (143, "Country does not have a currency") + ": " + country;
					Log.Error (currencyError);
					return null;
				}
				return countryData.Currency;
			}
			catch (Component.RepositoryLookupException e)
			{
				// An empty exception message falls back to the exception's ToString text, so the
				// error carries some text.
				currencyError = String.IsNullOrEmpty(e.Message) ? e.ToString() : e.Message;
				Log.Error(currencyError);
				return null;
			}
		}
	}
}
