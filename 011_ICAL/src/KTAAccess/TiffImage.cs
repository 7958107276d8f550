using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// Wraps one GDI+ bitmap. To write a multipage file, call SaveFile on the first page, then
    /// SaveAdd once for each further page, then Flush. Flush alone closes the file stream that
    /// SaveFile opened.
    /// </summary>
    public class TiffImage
    {
        private Bitmap bitmap;
        private FileStream fs;

        /// <summary>
        /// Create TiffImage from a Tiff stream
        /// </summary>
        /// <param name="tiffStream">the Tiff stream</param>
        public TiffImage(System.IO.Stream tiffStream)
        {
            // GDI+ keeps reading from the source stream while the image lives, so the caller must
            // keep tiffStream open for as long as this instance is used.
            bitmap = System.Drawing.Image.FromStream(tiffStream) as Bitmap;
        }

        /// <summary>
        /// Create TiffImage from drawing.Bitmap
        /// </summary>
        public TiffImage(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>
        /// Returns all pages in a Tiff as an array of Tiffs
        /// </summary>
        /// <param name="tiffStream">the tiff with all the pages</param>
        public static TiffImage[] FromStream(System.IO.Stream tiffStream)
        {
            Bitmap bm = System.Drawing.Image.FromStream(tiffStream) as Bitmap;

            // Counts pages only. A single-page file gives 1, so the early returns below cover it.
            int c = bm.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

            if (c == 0)
                return new TiffImage[0];

            if (c == 1)
                return new TiffImage[] { new TiffImage(bm) };

            TiffImage[] tiffs = new TiffImage[c];

            for (int i = 0; i < c; i++)
            {
                // Save writes only the active frame, so each MemoryStream ends up holding a
                // single-page TIFF.
                bm.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, i);

                // This stream is not disposed, because the new page's bitmap goes on reading from
                // it.
                MemoryStream s = new MemoryStream();
                bm.Save(s, ImageFormat.Tiff);
                // Rewind so the new image decodes from the first byte.
                s.Position = 0;
                tiffs[i] = new TiffImage(s);
            }

            return tiffs;
        }

        /// <summary>
        /// Get horizontal resolution 
        /// </summary>
        public int XResolution
        {
            get
            {
                // The cast truncates a fractional resolution, so 199.9 dpi reads as 199.
                return (int)bitmap.HorizontalResolution;
            }
        }

        /// <summary>
        /// Get vertical resolution 
        /// </summary>
        public int YResolution
        {
            get
            {
                return (int)bitmap.VerticalResolution;
            }
        }


        /// <summary>
        /// Scale Image to a given square resolution (units per inch)
        /// </summary>
        /// <param name="resolution">Target resolution</param>
        public void ScaleImage(int resolution)
        {
            // Pixel size grows by target/current dpi. For example, 1700 px at 200 dpi scaled to
            // 300 dpi gives 1.5 * 1700 = 2550 px. The result is truncated.
            int newWidth = (int)(((double)resolution / bitmap.HorizontalResolution) * bitmap.Width);
            int newHeight = (int)(((double)resolution / bitmap.VerticalResolution) * bitmap.Height);

            // Drawing happens on a 32bpp surface because Graphics.FromImage cannot draw onto an
            // indexed format such as 1bpp.
            using (Bitmap newbmp = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb))
            {
                using (Graphics gr = Graphics.FromImage(newbmp))
                {
                    gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    gr.DrawImage(bitmap, new Rectangle(0, 0, newWidth, newHeight));
                }

                bitmap.Dispose();

                // note this postscript: Convert to one bit per pix - otherwise get exceptions during flush

                bitmap = newbmp.Clone(new Rectangle(0, 0, newWidth, newHeight), PixelFormat.Format1bppIndexed);

                // The clone does not carry the target dpi, so it is set here; XResolution and
                // YResolution then report the target.
                bitmap.SetResolution(resolution, resolution);
            }
        }

        /// <summary>
        /// Rotates clockwise by 90, 180 or 270 degrees. Any other value, including 0, 360 and
        /// negative angles, leaves the image unchanged.
        /// </summary>
        public void RotateImage(int angle)
        {
            RotateFlipType rotateType = RotateFlipType.RotateNoneFlipNone;

            switch (angle)
            {
                case 90:
                    rotateType = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateType = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateType = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    rotateType = RotateFlipType.RotateNoneFlipNone;
                    break;
            }
            if (rotateType != RotateFlipType.RotateNoneFlipNone)
                bitmap.RotateFlip(rotateType);

        }
        /// <summary>
        /// Save and the first image of a multipage Tiff to file
        /// </summary>
        /// <param name="tiffFileName">Output File Name</param>
        public void SaveFile(string tiffFileName, TiffTypes tiffFileFormat)
        {
            //the file stream is critical for working code, do not delete!
            fs = System.IO.File.Open(tiffFileName, FileMode.Create);

            ImageCodecInfo tiffCodec = null;
            foreach (ImageCodecInfo codec in
                ImageCodecInfo.GetImageEncoders())
            {
                // The first encoder whose MIME type is image/tiff is used.
                if (codec.MimeType == "image/tiff")
                {
                    tiffCodec = codec;
                    break;
                }
            }

            // The SaveFlag MultiFrame parameter keeps fs open for appending, so pages from SaveAdd
            // land in this same file.
            bitmap.Save(fs, tiffCodec, GetEncoderParametersForSave(tiffFileFormat));
        }
        /// <summary>
        /// Add an image to a multipage Tiff already loaded with SaveFile
        /// </summary>
        /// <param name="image">the Tiff to add to the Multipage Tiff</param>
        public void SaveAdd(TiffImage image, TiffTypes tiffFileFormat)
        {
            // Must be called on the instance that ran SaveFile. The added page is written into
            // that instance's open stream.
            bitmap.SaveAdd(image.bitmap, GetEncoderParametersForSaveAdd(tiffFileFormat));
        }

        /// <summary>
        /// Gets the encoder parameters used to save a multipage tiff
        /// </summary>
        private static EncoderParameters GetEncoderParametersForSave(TiffTypes tiffFileFormat)
        {
            EncoderParameters ep = new EncoderParameters(2);
            var param = GetCompressionEncoder(tiffFileFormat);
            ep.Param[0] = param;
            ep.Param[1] = GetSaveMultiframeEncoder(tiffFileFormat);

            return ep;
        }

        /// <summary>
        /// Gets the save encoder parameter used to save a multipage tiff
        /// </summary>
        private static EncoderParameter GetSaveMultiframeEncoder(TiffTypes tiffFileFormat)
        {
            return new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
        }

        /// <summary>
        /// Gets the encoder parameters used to append pages to a previously saved tiff
        /// </summary>
        private static EncoderParameters GetEncoderParametersForSaveAdd(TiffTypes tiffFileFormat)
        {
            EncoderParameters ep = new EncoderParameters(2);
            ep.Param[0] = GetCompressionEncoder(tiffFileFormat);
            ep.Param[1] = GetSaveAddEncoder(tiffFileFormat);

            return ep;
        }

        /// <summary>
        /// Gets the save add encoder parameter needed to append pages to a previously saved tiff
        /// </summary>
        private static EncoderParameter GetSaveAddEncoder(TiffTypes tiffFileFormat)
        {
            // FrameDimensionPage appends the image as a new page.
            return new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
        }

        /// <summary>
        /// Gets the encoder parameter used to override the Compression scheme of the saved tiff
        /// </summary>
        private static EncoderParameter GetCompressionEncoder(TiffTypes tiffFileFormat)
        {
            Encoder paramType = Encoder.Compression;

            // Any TiffTypes value not listed below falls back to CCITT G4.
            EncoderValue paramValue = EncoderValue.CompressionCCITT4;

            switch (tiffFileFormat)
            {
                case TiffTypes.TifG3:
                    paramValue = EncoderValue.CompressionCCITT3;
                    break;
                case TiffTypes.TifG4:
                    paramValue = EncoderValue.CompressionCCITT4;
                    break;
                case TiffTypes.TifHuf:
                    paramValue = EncoderValue.CompressionRle;
                    break;
                case TiffTypes.TifLzw:
                    paramValue = EncoderValue.CompressionLZW;
                    break;
            }

            return new EncoderParameter(paramType, (long)paramValue);
        }

        /// <summary>
        /// Flushes the multipage tiff
        /// </summary>
        public void Flush()
        {
            //For flushing, this has to remain as Format1bppIndexed 
            bitmap.SaveAdd(GetEncoderParametersForFlush());

            // fs is null when SaveFile was never called on this instance.
            if (fs != null)
                fs.Close();
        }

        /// <summary>
        /// Gets the encoder parameters used to flush the tiff
        /// </summary>
        private static EncoderParameters GetEncoderParametersForFlush()
        {
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.Flush);

            return ep;
        }        
    }
}
