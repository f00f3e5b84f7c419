/*
 * Bundles a link and its delivery information into an event tagged as a resource delivery update;
 * both values are set once in the constructor and read back through accessors.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Represents resource delivery update notification event.
	/// </summary>
	public class eEventNtfResourceDeliveryUpdate : eClientEvent, IDisposable
	{
		protected eLink link;
		protected eDeliveryInfo deliveryInfo;
		public eEventNtfResourceDeliveryUpdate(eLink _link, eDeliveryInfo _deliveryInfo)
		{
			link = _link;
			deliveryInfo = _deliveryInfo;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_NTF_RESOURCE_DELIVERY_UPDATE;
		}
		public eLink Link()
		{
			return link;
		}
		public eDeliveryInfo DeliveryInfo()
		{
			return deliveryInfo;
		}

		#region IDisposable Implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			// Dispose releases nothing here; its only effect is telling the runtime not to
			// finalize this object.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
