/*
 * Keeps the resource given at construction and makes each subclass name its event through the
 * abstract Type(). Dispose has nothing to free.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Base of the events that carry a resource.
	/// </summary>
	public abstract class eEventResourceBase : eClientEvent, IDisposable
	{
		protected eResource resource;

		protected eEventResourceBase(eResource _resource)
		{
			resource = _resource;
		}
		/// <summary>
		/// Abstract here, unlike the virtual Type() of the result events.
		/// </summary>
		public abstract eEventType Type();
		public eResource Resource()
		{
			return resource;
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
