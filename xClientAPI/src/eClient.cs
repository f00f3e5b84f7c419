/*
 * Wraps a raw pointer to a native ResourceDownload client and adds convenience members over the
 * client interface; Client hands the stored pointer back unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// Abstracts internal client's implementation.
	/// </summary>
	internal partial class eClient : eClientInterface, IDisposable
	{
		protected unsafe ResourceDownload.iClient* client;

		public unsafe eClient(ResourceDownload.iClient* client)
		{
			this.client = client;
		}

		public virtual int ResourceDownloadingStart(string senderEmail, eLink link)
		{
			return ResourceDownloadingStart(senderEmail, link, "");
		}

		public virtual void OutEventsRelease(ref eEvents events)
		{
			// Clears only the caller's variable; the events object itself is not disposed here.
			events = null;
		}

		unsafe public ResourceDownload.iClient* Client()
		{
			return client;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
