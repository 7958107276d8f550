/*
 * Plain holder for a rectangle's four edges and its page index, which starts at -1.
 */
using System;

namespace ICAL.ComponentAccess
{
	public class BoundingBox
	{
		public Int32 Top { get; set; }
		public Int32 Left { get; set; }
		public Int32 Right { get; set; }
		public Int32 Bottom { get; set; }
		public Int32 PageIndex { get; set; } = -1;
	}
}
