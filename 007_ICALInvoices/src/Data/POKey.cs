/*
 * Identifies a purchase order by PO number, company code, extension and partition, and can serve
 * as a value key. Equals requires all four to match ordinally. The hash uses only PONumber, which
 * still gives equal keys equal hashes, and a null PONumber hashes to 0.
 */
using System;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IPOKey))]
	[Guid("87CCBEFB-0CD9-4716-916B-C327BE0361DC")]
	public class POKey : IPOKey
	{

		public string PONumber { get; set; }
		public string CompanyCode { get; set; }
		public string POExtension { get; set; }
		public string POPartition { get; set; }
		public override int GetHashCode() => PONumber?.GetHashCode() ?? 0;
		public override bool Equals(object obj)
		{
			POKey other = obj as POKey;
			return other != null && (PONumber == other.PONumber && CompanyCode == other.CompanyCode && POExtension == other.POExtension && POPartition == other.POPartition);
		}
		public string ToLogString() => (PONumber ?? "PONumber is null") + "/" + (CompanyCode ?? "CompanyCode is null") + "/" + (POExtension ?? "POExtension is null") + "/" + (POPartition ?? "POPartition is null");
	}
}
