/*
 * Checks how Solution routes field events. A candidate list's name is mapped through
 * FieldNameMapping to an internal field name, and only the post-evaluate or post-analysis handler
 * registered under that internal name is called. A second test shows that names never registered
 * pass through the mapping unchanged in both directions.
 */
using System.Collections.Generic;
using System.Reflection;
using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Event.Field;
using Xunit;

namespace ICAL.Tests.Framework
{
    public class SolutionTests
    {
        /// <summary>A candidate list that only knows its name.</summary>
        public class NamedList : DispatchProxy
        {
            public string Name;

            /// <summary>
            /// Only the Name getter answers; every other member of ICandidateList called on this
            /// proxy returns null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name == "get_Name" ? Name : null;

            public static ICandidateList Create(string name)
            {
                // DispatchProxy.Create returns an instance of a type derived from NamedList, so
                // the cast back reaches the Name field that Invoke serves.
                var list = DispatchProxy.Create<ICandidateList, NamedList>();
                ((NamedList)(object)list).Name = name;
                return list;
            }
        }

        private class Recorder : IFieldPostEvaluateEventHandler, IFieldPostAnalysisEventHandler
        {
            public readonly List<string> Calls = new List<string>();

            public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList) => Calls.Add("evaluate " + candidateList.Name);

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList) => Calls.Add("analysis " + candidateList.Name);
        }

        [Fact]
        public void FieldEventsReachTheHandlerOfTheMappedInternalName()
        {
            var solution = new Solution();
            var total = new Recorder();
            var other = new Recorder();
            // The arguments are internal name, external name and locator name; the calls below
            // show that both the locator name and the external name lead to the AmountTotal
            // handlers.
            solution.FieldNameMapping.Register("AmountTotal", "Total", "TotalLocator");
            solution.RegisterFieldPostEvaluateEventHandler("AmountTotal", total);
            solution.RegisterFieldPostAnalysisEventHandler("AmountTotal", total);
            // This handler is registered under the external name, so it receives nothing, because
            // dispatch looks handlers up by the mapped internal name.
            solution.RegisterFieldPostEvaluateEventHandler("Total", other);

            solution.Field_PostEvaluate(NamedList.Create("TotalLocator"), null);
            solution.Field_PostAnalysis(NamedList.Create("Total"), null);
            // A list whose name has no mapping and no handler is passed over without error, and
            // neither recorder sees it.
            solution.Field_PostEvaluate(NamedList.Create("Unregistered"), null);

            Assert.Equal(new[] { "evaluate TotalLocator", "analysis Total" }, total.Calls);
            Assert.Empty(other.Calls);
        }

        [Fact]
        public void UnmappedNamesStandForThemselves()
        {
            var mapping = new Solution().FieldNameMapping;
            mapping.Register("InvoiceDate", "Date");

            Assert.Equal("Date", mapping.GetExternalName("InvoiceDate", true));
            // A name that was never registered comes back as it is.
            Assert.Equal("PONumber", mapping.GetExternalName("PONumber"));
            Assert.Equal("InvoiceDate", mapping.GetInternalName("Date"));
            // Register with two arguments adds no locator name, so the locator list stays empty.
            Assert.Empty(mapping.GetLocatorNames());
        }
    }
}
