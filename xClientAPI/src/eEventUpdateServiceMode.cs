/*
 * Reports a change of service mode together with a read-only reason in one event tagged as a
 * service mode update; both values are captured at construction and returned unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Represents service mode update event.
	/// </summary>
	public class eEventUpdateServiceMode : eClientEvent, IDisposable
	{
		protected eServiceMode mode;
		protected eServiceReadOnlyReason reason;
		public eEventUpdateServiceMode(eServiceMode _mode, eServiceReadOnlyReason _reason)
		{
			mode = _mode;
			reason = _reason;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_UPDATE_SERVICE_MODE;
		}
		public eServiceMode Mode()
		{
			return mode;
		}
		public eServiceReadOnlyReason ReadOnlyReason()
		{
			// Returned whatever the mode, since the constructor takes a reason in every case.
			return reason;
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
