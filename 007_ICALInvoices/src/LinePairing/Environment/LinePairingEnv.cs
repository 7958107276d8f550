/*
 * Bundles the settings, lookups, line-matching factory, logger and user-exit delegates that line
 * pairing reads from. The constructor fills each of these services with an in-memory
 * implementation from this namespace, a PMELineMatcherFactory or a ConsoleLogger, so a new
 * instance can be used at once. Callers may replace any of them through the public setters.
 * ShortPay and the user-exit delegates keep their default values, false and null.
 */
using ICAL.Invoices.Component;
using ICAL.Invoices.LinePairing.Environment.LineIdentification;
using ICAL.Framework.Logger;
using System;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class LinePairingEnv
    {
        public LinePairingEnv()
        {
            Settings = new Settings();
            MiscChargesCategoryLookup = new MiscChargesCategoryLookup();
            LineIdentificationEngineFactory = new PMELineMatcherFactory();
            ISOCodeLookup = new ISOCodeLookup();
            TaxJurisdictionCodeLookup = new TaxJurisdictionCodeLookup();
            UOMConversionRulesSet = new UOMConversionRulesSet();
            PlantDataLookup = new PlantDataLookup();
            CountryDataLookup = new CountryDataLookup();
            Logger = new ConsoleLogger();
        }

        public ILogger Logger { get; set; }

        public ISettings Settings { get; set; }

        public ILineIdentificationEngineFactory LineIdentificationEngineFactory { get; set; }

        public bool ShortPay { get; set; }

        public IMiscChargesCategoryLookup MiscChargesCategoryLookup { get; set; }

        /// <summary>
        /// Goes through whichever Logger is set at call time and writes at Info level, so a
        /// replaced logger receives these messages.
        /// </summary>
        public void Log(string msg)
        {
            Logger.Info(msg);
        }

        public IISOCodeLookup ISOCodeLookup { get; set; }

        public IUOMConversionRulesSet UOMConversionRulesSet { get; set; }

        public IPlantDataLookup PlantDataLookup { get; set; }

        public ICountryDataLookup CountryDataLookup { get; set; }

        public Component.ITaxJurisdictionCodeLookup TaxJurisdictionCodeLookup { get; set; }

        public UserExitSAPConditionsDelegate UserExitSAPConditions { get; set; }
        public UserExitSetReferenceForEntrySheetDelegate UserExitSetReferenceForEntrySheet { get; set; }
        public UserExitSetEntrySheetNumberDelegate UserExitSetEntrySheetNumber { get; set; }
        
        public UserExitPreMaterialLinePairingDelegate UserExitPreMaterialLinePairing { get; set; }
    }
}
