using System;
using System.Collections.Generic;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Represents a simple cache for vendor addresses. Provides simple adding and retrieving plus an expiration time.
	/// </summary>
	public class VendorAddressCache
	{
		/// <summary>
		/// Amount of Seconds that an element is regarded as valid. 0 means infinity. Default: <c>60</c>.
		/// </summary>
		public int ExpirationTime { get; set; } = 60;

		/// <summary>
		/// Maximum number of vendor addresses in this cache. If <see cref="ICAL.Invoices.Component.VendorAddressCache.Add"/> reaches it, older items will be deleted. Deletes at least one or one fifth in the case that more items are added.
		/// </summary>
		/// <value>The max size.</value>
		public int MaxSize { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ICAL.Invoices.Component.VendorAddressCache"/> class.
		/// </summary>
		public VendorAddressCache()
		{
			MaxSize = 100;
		}

		/// <summary>
		/// Gets the <see cref="ICAL.Invoices.Data.VendorAddress"/> with the specified id.
		/// </summary>
		/// <param name="id">Id.</param>
		public ICAL.Invoices.Data.VendorAddress this[string id] 
		{ 
			get { return Get(id); }
		}
			
		/// <summary>
		/// Adds the specified address with the specified id.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="address">Address.</param>
		public void Add(string id, VendorAddress address)
		{
			// The dictionary doubles as the lock object, so the dictionary and the id list are
			// always changed together under it.
			lock (vendorAddresses)
			{
				// The ids are kept oldest first, so eviction drops the front. With MaxSize 100, 20
				// are removed and 80 kept; with MaxSize below 5, one is removed.
				if (vendorAddressIds.Count == MaxSize)
				{
					int removeCount = MaxSize / 5;
					if (removeCount < 1)
						removeCount = 1;
					int keepCount = MaxSize - removeCount;
					for (int i = 0; i < removeCount; i++)
						vendorAddresses.Remove(vendorAddressIds[i]);
					vendorAddressIds = vendorAddressIds.GetRange(removeCount, keepCount);
				}

				bool idExists = vendorAddresses.ContainsKey(id);
				// Re-adding an existing id replaces the entry and resets its creation time.
				vendorAddresses[id] = new VendorAddressCacheEntry() { Address = address };
				if (idExists)
					vendorAddressIds.Remove(id);
				vendorAddressIds.Add(id);
			}
		}

		/// <summary>
		/// Gets the address with the specified id.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public ICAL.Invoices.Data.VendorAddress Get(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;
			lock (vendorAddresses)
			{
				VendorAddressCacheEntry value;
				if (vendorAddresses.TryGetValue(id, out value))
				{
					// Expired entries are removed only when they are read; ExpirationTime 0 or
					// below disables expiry.
					if (ExpirationTime > 0 && (DateTime.Now - value.CreatedAt).TotalSeconds > ExpirationTime)
					{
						vendorAddresses.Remove(id);
						vendorAddressIds.Remove(id);
						return null;
					}
					return value.Address;
				}
				return null;
			}
		}

		/// <summary>
		/// Clears this cache.
		/// </summary>
		public void Clear()
		{
			lock (vendorAddresses)
			{
				vendorAddresses.Clear();
				vendorAddressIds.Clear();
			}
		}
			
		IDictionary<string, VendorAddressCacheEntry> vendorAddresses = new Dictionary<string, VendorAddressCacheEntry>();
		List<string> vendorAddressIds = new List<string>();
	}

	internal class VendorAddressCacheEntry
	{
		public DateTime CreatedAt { get { return createdAt; } }
		public ICAL.Invoices.Data.VendorAddress Address { get; set; }	

		/// <summary>
		/// The timestamp is set when the entry is created, and Add creates a fresh entry each time,
		/// so a re-add restarts expiry.
		/// </summary>
		private DateTime createdAt = DateTime.Now;
	}
}
