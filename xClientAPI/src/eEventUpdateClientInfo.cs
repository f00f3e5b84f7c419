/*
 * Wraps a client identifier from the xClientWrap layer in an event tagged as a client info update,
 * exposing it unchanged through ClientId.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Represents client info update event.
	/// </summary>
	public class eEventUpdateClientInfo : eClientEvent, IDisposable
	{
		protected xClientWrap.eClientId clientId;
		public eEventUpdateClientInfo(xClientWrap.eClientId _clientId)
		{
			clientId = _clientId;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_UPDATE_CLIENT_INFO;
		}
		public xClientWrap.eClientId ClientId()
		{
			return clientId;
		}

		#region IDisposable Implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			// Called after Dispose(true) so the runtime skips finalizing this object.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
