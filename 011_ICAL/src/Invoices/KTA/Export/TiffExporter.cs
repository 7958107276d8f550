/*
 * Writes a document as a multi-page TIFF when the EXP OUTPUTTIFFFILE setting is on. Export reads
 * the TIFF rendition from ComponentUtils and scales each page to the configured resolution. It
 * rotates each page to match the page order from the document service, chooses the compression
 * from the TiffFormat setting and saves all pages into one file. Later pages are appended to the
 * first image's file, which is flushed at the end.
 */
using System.IO;
using ICAL.Invoices.Export;
using ICAL.Framework.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Export
{
    /// <summary>
    /// This class attempts to copy the TIFF rendition of the document to the
    /// folder. 
    /// </summary>
    public class TiffExporter : DocumentExporter
    {
        /// <summary>
        /// Used when TiffDPI is unset or 0.
        /// </summary>
        protected const int DEFAULTTIFFRESOLUTION = 300;

        /// <summary>
        /// The accepted TiffFormat values. Matching is exact and case-sensitive, and any other
        /// value falls back to G4.
        /// </summary>
        protected const string G4FAX = "G4FAX";
        protected const string G3FAX = "G3FAX";
        protected const string LZWFAX = "LZWFAX";
        protected const string HUFFAX = "HUFFAX";

        ComponentUtils componentUtils = new ComponentUtils();

        public TiffExporter(ProjectContext ctx)
            : base(ctx, "%TIF")
        {
        }

        public override bool RequiresPDF
        {
            get { return true; }
        }

        #region DocumentExporter members

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("EXP", "OUTPUTTIFFFILE", false);                
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            CheckPath(doc, ref path);

            string fileout = GetFilename(doc, "TIFFNAME", "tif");
            string fullPath = path + fileout;

            //A value of 0 means no resolution is configured. So use a default instead.
            int resolution = Settings.GetIntSetting("EXP", "TiffDPI", 0);
            if (resolution == 0)
                resolution = DEFAULTTIFFRESOLUTION;

            TiffTypes tifType = TiffTypes.TifG4;

            ICAL.KTAAccess.CoreDocument coreDoc = ((Document)(doc.Workdoc)).CoreDocument;
            TiffImage[] tifImages = null;
            
            using (Stream tiffData = componentUtils.GetTiff(doc.Workdoc))
            {
                tifImages = TiffImage.FromStream(tiffData);

                int idx = 0;
                // Pages from the document service are walked in step with the TIFF images, so the
                // first page's rotation applies to the first image and so on; images beyond the
                // page count are not rotated.
                System.Collections.Generic.List<Agility.Sdk.Model.Capture.Page>.Enumerator enumPages = coreDoc.DocumentService.GetDocument(coreDoc.SessionId, null, coreDoc.DocumentID).Pages.GetEnumerator();

                foreach (TiffImage tif in tifImages)
                {
                    // Scaling runs only when either axis differs; for example, a 200 by 200 image
                    // with TiffDPI unset is scaled to 300.
                    if (resolution != tif.XResolution || resolution != tif.YResolution)
                        tif.ScaleImage(resolution);

                    if (enumPages.MoveNext())
                    {
                        Agility.Sdk.Model.Capture.Page page = (Agility.Sdk.Model.Capture.Page)enumPages.Current;
                        tif.RotateImage(page.RotationType);
                    }

                    idx++;
                }

                //Determine TiffFormat
                string format = Settings.GetStringSetting("EXP", "TiffFormat", null);
                // An empty or missing TiffFormat keeps the G4 default set above.
                if (!string.IsNullOrEmpty(format))
                {
                    switch (format)
                    {
                        case TiffExporter.G4FAX:
                            tifType = TiffTypes.TifG4;
                            break;
                        case TiffExporter.G3FAX:
                            tifType = TiffTypes.TifG3;
                            break;
                        case TiffExporter.LZWFAX:
                            tifType = TiffTypes.TifLzw;
                            break;
                        case TiffExporter.HUFFAX:
                            tifType = TiffTypes.TifHuf;
                            break;
                        default:
                            tifType = TiffTypes.TifG4;
                            break;
                    }
                }

                //Save the Tiff                
                for (int idx2 = 0; idx2 < tifImages.Length; idx2++)
                {
                    // The first image creates the file at fullPath with SaveFile; each later image
                    // is appended through SaveAdd on that first image, so the page order follows
                    // the rendition.
                    if (idx2 == 0)
                    {
                        tifImages[0].SaveFile(fullPath, tifType);
                    }
                    else
                    {
                        tifImages[0].SaveAdd(tifImages[idx2], tifType);
                    }
                }
                // Flush runs only when there is at least one image; with none, no file is written.
                if (tifImages.Length > 0) tifImages[0].Flush();
            }
        }
        #endregion
    }
}
