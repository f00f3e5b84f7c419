/*
 * Carries an authorization expiration notice as an immutable event whose Type tag lets consumers
 * tell it apart before casting to read the expiration value.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Represents authorization expiration notification event.
	/// </summary>
	public class eEventNtfAuthWillExpire : eClientEvent, IDisposable
	{
		protected UInt64 expirationDateTime;
		public eEventNtfAuthWillExpire(UInt64 _expirationDateTime)
		{
			expirationDateTime = _expirationDateTime;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_NTF_AUTH_WILL_EXPIRE;
		}
		public UInt64 ExpirationDateTime()
		{
			// Returned exactly as passed to the constructor, without conversion to a date type.
			return expirationDateTime;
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
