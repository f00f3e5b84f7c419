/*
 * Holds one delivery record in protected fields behind read-only properties, filled by an empty, a
 * copying or a five-argument constructor. Dispose frees nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// What one addressee's device did with a resource, and when.
	/// </summary>
	public class eDeliveryInfo : IDisposable
	{
		protected string addressee;
		protected string deviceInfo;
		protected string location;
		/// <summary>
		/// A raw ulong, kept as given and not converted to DateTime.
		/// </summary>
		protected ulong dateTime;
		/// <summary>
		/// status and appType start as INVALID. The five-argument constructor never sets appType,
		/// so AppTypeClient then reports INVALID cast.
		/// </summary>
		protected eResourceDeliveryStatus status = eResourceDeliveryStatus.INVALID;
		protected eAppType appType = eAppType.INVALID;

		public eDeliveryInfo()
		{
		}
		/// <summary>
		/// Copies every field, appType included, unlike the five-argument constructor.
		/// </summary>
		public eDeliveryInfo(eDeliveryInfo deliveryInfo)
		{
			addressee = deliveryInfo.addressee;
			deviceInfo = deliveryInfo.deviceInfo;
			location = deliveryInfo.location;
			dateTime = deliveryInfo.dateTime;
			status = deliveryInfo.status;
			appType = deliveryInfo.appType;
		}
		public eDeliveryInfo(string _addressee, string _deviceInfo, string _location, ulong _dateTime, eResourceDeliveryStatus _status)
		{
			addressee = _addressee;
			deviceInfo = _deviceInfo;
			location = _location;
			dateTime = _dateTime;
			status = _status;
		}
		public string Addressee
		{
			get { return addressee; }
		}
		public string DeviceInfo
		{
			get { return deviceInfo; }
		}
		public string Location
		{
			get { return location; }
		}
		public ulong DateTime
		{
			get { return dateTime; }
		}
		public eResourceDeliveryStatus Status
		{
			get { return status; }
		}
		/// <summary>
		/// eAppType and eAppTypeClient have the same values.
		/// </summary>
		public eAppTypeClient AppTypeClient
		{
			get { return (eAppTypeClient)appType; }
		}

		#region IDisposable Implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
