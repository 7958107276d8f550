using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Processing;
using ICAL.Invoices.LinePairing.Processing.Material;
using ICAL.Invoices.LinePairing.Processing.Service;
using ICAL.Invoices.LinePairing.Utility;

namespace ICAL.Invoices.LinePairing
{
    /// <summary>
    /// The Line Pairing service
    /// </summary>
    public class LinePairingService
    {
        #region constants
        private const string POTYPE_SERVICE = "SERVICE";
        #endregion constants

        #region members 
        private LinePairingEnv env;
        private MaterialLineSelector materialLineSelector;
        private ServiceLineSelector serviceLineSelector;
        #endregion members

        #region Public Properties

        /// <summary>
        /// do we do service line pairing
        /// </summary>
        public bool DoLinePairingForService
        {
            // Switched off unless the setting says otherwise, so service POs skip pairing by
            // default.
            get { return env.Settings.GetBool("DoLinePairingForService", "LPR", false); }
        }

        /// <summary>
        /// Entering misc charges on service line sheet 
        /// </summary>
        public bool HandleMiscChargesForServices
        {
            get { return env.Settings.GetBool("HandleMiscChargesForServices", "MSC", false); }
        }
        #endregion Public Properties

        #region Public Functions
        public LinePairingService(LinePairingEnv env)
        {
            this.env = env;
            this.materialLineSelector = new MaterialLineSelector(env);
            this.serviceLineSelector = new ServiceLineSelector(env);
        }

        /// <summary>
        /// Perform line pairing
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public LinePairingResult PairLines(LinePairingJob job)
        {
            LinePairingCtx ctx = null;

            // bypass line pairing for services when switched off
            if (job.Document.POType == POTYPE_SERVICE)
            {
                if (!DoLinePairingForService)
                {
                    this.env.Log("Service PO - line pairing switched off");
                    // An empty result has no reason code and no lines, so CorrectionRequired is
                    // false and the misc charge step is never run.
                    return new LinePairingResult();
                }
                if (HandleMiscChargesForServices)
                {
                    ctx = serviceLineSelector.IdentifyServiceLines(job);
                }
                else
                {
                    ctx = serviceLineSelector.IdentifyServiceLines(job);
                    // Freight stats are applied before misc charges are handled, so the misc
                    // charge handler sees the adjusted reason code and counts.
                    ctx.SetThirdPartyFreightStats();
                }
            }

            else
            {
                ctx = materialLineSelector.IdentifyMaterialLines(job);
                // Invoices placed onto retention holding will also have Undefined flag switched
                // We do not want their results changed
                ctx.SetThirdPartyFreightStats();
            }

            MiscChargeHandler miscChargeHandler = new MiscChargeHandler(env);
            // Runs for both service and material pairing and may change ctx.Result before it is
            // returned.
            miscChargeHandler.HandleMiscCharges(ctx);

            return ctx.Result;
        }
        #endregion Public Functions
    }
}
