/*
 * Turns untyped engine objects into wrappers for the component-access interfaces. Each Get method
 * casts its argument to the matching engine type and wraps it, so an argument of the wrong type
 * fails with InvalidCastException. Only the document wrapper is kept between calls, in
 * lastWorkdoc, and ClearCache drops it. The utilities object is created once per factory and
 * returned on every call.
 */
using Kofax.Cascade.Project;

namespace ICAL.CascadeAccess
{
    public class ComponentFactory : ICAL.ComponentAccess.IComponentFactory
    {
        /// <summary>
        /// The last document wrapper handed out, reused while incoming documents keep the same
        /// GUID.
        /// </summary>
        ICAL.ComponentAccess.IWorkdoc lastWorkdoc;
        ComponentUtils utils = new ComponentUtils();

        public ICAL.ComponentAccess.IWorkdoc GetWorkdoc(object workdoc)
        {
            var cscXDocument = (Kofax.Cascade.XDoc.CscXDocument)workdoc;
            // A new wrapper is made when nothing is cached or the GUIDs differ. A different engine
            // object with the cached GUID still gets the old wrapper.
            if (lastWorkdoc == null || cscXDocument.GUID != lastWorkdoc.Id)
            {
                lastWorkdoc = new CascadeAccess.Document
                {
                    CscXDocument = cscXDocument
                };
            }
            return lastWorkdoc;
        }

        public ICAL.ComponentAccess.IField GetField(object field)
        {
            return new CascadeAccess.Field
            {
                CscXDocField = (Kofax.Cascade.XDoc.CscXDocField)field
            };
        }

        public ICAL.ComponentAccess.IProject GetProject(object theProject)
        {
            return new CascadeAccess.Project
            {
                CscProject = (CscProject)theProject
            };
        }

        public ICAL.ComponentAccess.IDocClass GetDocClass(object theDocClass)
        {
            return new CascadeAccess.Class
            {
                CscClass = (CscClass)theDocClass
            };
        }

        public ICAL.ComponentAccess.IComponentUtils GetComponentUtils()
        {
            return utils;
        }

        public void ClearCache()
        {
            lastWorkdoc = null;
        }

		public ICAL.ComponentAccess.ICandidateList GetCandidateList(object candidateList, string name = null)
        {
            // A dotted name selects sub-field alternatives, with the part after the first dot as
            // the sub-field name: "A.B" gives "B" and "A.B.C" also gives "B". A null or dot-free
            // name yields plain alternatives with that locator name.
            if (name != null && name.Contains("."))
            {
                var splitName = name.Split('.');
                return new SubFieldAlternatives
                {
                    CscXDocFieldAlternatives = (Kofax.Cascade.XDoc.ICscXDocFieldAlternatives)candidateList,
                    Name = name,
                    SubFieldName = splitName[1]
                };
            }
            else
            {
                return new Alternatives
                {
                    CscXDocFieldAlternatives = (Kofax.Cascade.XDoc.ICscXDocFieldAlternatives)candidateList,
                    LocatorName = name
                };
            }
        }
    }
}
