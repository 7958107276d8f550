using System;

namespace ICAL.Invoices.Util
{
    using System;

    using ICAL.ComponentAccess;

    public class PixUtils
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns true if the given workdoc is a pix invoice.
        /// </summary>
        /// <param name="workdoc">
        /// The workdoc.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsPixDocument(IWorkdoc workdoc)
        {
            // Only a stored value of "TRUE", in any letter case, counts; a missing field gives
            // false.
            var pixDocument = workdoc.GetStorageFieldValue("PIXDOCUMENT");
            return pixDocument != null && pixDocument.ToUpper() == "TRUE";
        }
        #endregion
    }
}
