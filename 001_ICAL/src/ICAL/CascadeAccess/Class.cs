using ICAL.ComponentAccess;
using Kofax.Cascade.Project;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Wraps a document class of the engine's project.
    /// </summary>
    public class Class : IDocClass
    {
        public CscClass CscClass { get; set; }

        public string Name
        {
            get { return CscClass.Name; }
        }

        /// <summary>
        /// Null for a class at the top of the hierarchy.
        /// </summary>
        public string Parent
        {
            get { return CscClass.ParentClass == null ? null : CscClass.ParentClass.Name; }
        }

        public T unwrap<T>()
        {
            return (T)(object)CscClass;
        }
    }
}
