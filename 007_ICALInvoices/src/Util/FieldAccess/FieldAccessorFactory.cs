using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util.FieldAccess
{
    /// <summary>
    /// Hosts the creation of FieldAccessor instances.
    /// </summary>
    public class FieldAccessorFactory : IFieldAccessorFactory
    {
        /// <summary>
        /// Creates a new instance of FieldAccessor class
        /// </summary>
        /// <param name="ctx">Project context.</param>
        /// <param name="doc">Contains the IWorkDoc instance.</param>
        /// <param name="fieldName">The name of IField to access.</param>
        /// <returns>A new instance of FieldAccessor class.</returns>
        public IFieldAccessor Create(ProjectContext ctx, IWorkdoc doc, string fieldName)
        {
            // An unknown field name gives null instead of an accessor.
            IField field = (IField)doc.GetField(fieldName);

            if (field == null)
            {
                return null;
            }

            return new FieldAccessor(doc, field, ctx.ComponentUtils);
        }
    }
}
