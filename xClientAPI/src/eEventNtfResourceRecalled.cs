/*
 * Reports that the resource behind a link was recalled, pairing the link with the recall time as a
 * 64-bit value; Type returns the recall tag so consumers can dispatch on it.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Represents resource recall notification event.
	/// </summary>
	public class eEventNtfResourceRecalled : eClientEvent, IDisposable
	{
		protected eLink link;
		protected UInt64 recalledDT;
		public eEventNtfResourceRecalled(eLink _link, UInt64 _recalledDT)
		{
			link = _link;
			recalledDT = _recalledDT;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_NTF_RESOURCE_RECALLED;
		}
		public eLink Link()
		{
			return link;
		}
		public UInt64 RecalledDT()
		{
			// Returned as stored, with no unit conversion.
			return recalledDT;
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
