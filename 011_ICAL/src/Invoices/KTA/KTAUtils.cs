/*
 * Looks up a server variable on the session's current server. The variable name is used as search
 * text to narrow the candidates, then only an exact id match is returned, cast to string, or null
 * when nothing matches.
 */
using TotalAgility.Sdk;
using Agility.Sdk.Model.Server;
using Agility.Sdk.Model;
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Variables;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.KTA
{
    class KTAUtils
    {
            internal static string GetServerVariable(string sessionId, string variableName)
            {
                ServerService service = new ServerService();
                ServerSettingsSummary serverSummary = service.GetServerSettingsSummary(sessionId);

                ServerVariablesFilter filter = new ServerVariablesFilter();
                 filter.ServerIdentity = new ServerIdentity() { Id=serverSummary.ServerId };
                 filter.SearchText = variableName;
                 VariableSummaryCollection collection = service.GetServerVariables(sessionId, filter);
                foreach (VariableSummary variable in collection)
                {

                 // The search text can return other variables whose names merely contain it, so
                 // the id is compared exactly. A value that is not a string makes the cast throw.
                 if (variable.Identity.Id == variableName)
                     return (string) variable.Value;

                }
                return null;
            }
    }
}
