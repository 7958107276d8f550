using System;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util
{
	/// <summary>
	/// Compares positions of elements on pages of different resolutions, measured as on a 300 dpi
	/// page.
	/// </summary>
	public class PositionComparator
	{
		private readonly double[] xResolutionFactors;
		private readonly double[] yResolutionFactors;

		/// <summary>
		/// Factors are the pages' resolutions divided by 300, by page index.
		/// </summary>
		public PositionComparator(double[] xResolutionFactors, double[] yResolutionFactors)
		{
			this.xResolutionFactors = xResolutionFactors;
			this.yResolutionFactors = yResolutionFactors;
		}

		public PositionComparator(IWorkdoc doc) : this(new double[doc.PageCount], new double[doc.PageCount])
		{
			for (int i = 0; i < doc.PageCount; i++)
			{
				IImage image = doc.GetImage(i);
				xResolutionFactors[i] = image.XResolution / 300d;
				yResolutionFactors[i] = image.YResolution / 300d;
			}
		}

		/// <summary>
		/// Converts a horizontal distance in pixels of the page to pixels at 300 dpi; a page without
		/// a known resolution keeps the distance.
		/// </summary>
		public int ConvertX(int page, int pixels) => Convert(xResolutionFactors, page, pixels);

		/// <summary>
		/// Converts a vertical distance in pixels of the page to pixels at 300 dpi.
		/// </summary>
		public int ConvertY(int page, int pixels) => Convert(yResolutionFactors, page, pixels);

		/// <summary>
		/// True if both lie on the same page and each edge of one is within the tolerance (300 dpi
		/// pixels) of the other's.
		/// </summary>
		public bool IsSamePosition(IPageElement a, IPageElement b, int tolerance)
		{
			return a.PageIndex == b.PageIndex
				&& Math.Abs(ConvertX(a.PageIndex, a.Left) - ConvertX(b.PageIndex, b.Left)) <= tolerance
				&& Math.Abs(ConvertY(a.PageIndex, a.Top) - ConvertY(b.PageIndex, b.Top)) <= tolerance
				&& Math.Abs(ConvertX(a.PageIndex, a.Left + a.Width) - ConvertX(b.PageIndex, b.Left + b.Width)) <= tolerance
				&& Math.Abs(ConvertY(a.PageIndex, a.Top + a.Height) - ConvertY(b.PageIndex, b.Top + b.Height)) <= tolerance;
		}

		/// <summary>
		/// True if both lie on the same page with their tops within the tolerance.
		/// </summary>
		public bool IsInSameLine(IPageElement a, IPageElement b, int tolerance)
		{
			return a.PageIndex == b.PageIndex
				&& Math.Abs(ConvertY(a.PageIndex, a.Top) - ConvertY(b.PageIndex, b.Top)) <= tolerance;
		}

		/// <summary>
		/// True if a lies on a later page than b, or at least minDistance below b's bottom on the
		/// same page.
		/// </summary>
		public bool IsBelow(IPageElement a, IPageElement b, int minDistance)
		{
			if (a.PageIndex != b.PageIndex)
			{
				return a.PageIndex > b.PageIndex;
			}
			return ConvertY(a.PageIndex, a.Top) - ConvertY(b.PageIndex, b.Top + b.Height) >= minDistance;
		}

		private static int Convert(double[] factors, int page, int pixels)
		{
			if (factors == null || page < 0 || page >= factors.Length || factors[page] <= 0)
			{
				return pixels;
			}
			return (int)Math.Round(pixels / factors[page]);
		}
	}
}
