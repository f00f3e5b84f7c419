/*
 * Announces a new client state as an event whose Type tag identifies it as a state update; the
 * state is fixed at construction.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	public class eEventUpdateClientState : eClientEvent, IDisposable
	{
		protected eClientState state;
		public eEventUpdateClientState(eClientState _state)
		{
			state = _state;
		}
		/// <summary>
		/// Virtual, so a subclass can report a different tag.
		/// </summary>
		public virtual eEventType Type()
		{
			return eEventType.E_UPDATE_CLIENT_STATE;
		}
		public eClientState State()
		{
			return state;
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
