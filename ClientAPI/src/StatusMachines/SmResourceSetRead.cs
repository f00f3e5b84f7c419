/*
 * Marks one resource as read by starting the client's ResourceSetReadStatus call with a native
 * copy of the link. The class handles no result events of its own.
 */
namespace ClientAPI.StatusMachines
{
	using ClientAPI.Interfaces;
	using ClientTypes;
	using System;

	/// <summary>Set resource as Read</summary>
	internal class SmResourceSetRead : ClientEventRouter, IStatusMachine
    {
		private readonly StealthLink sourceLink;

		// Ctor ------------------------------------------------------------------

		/// <summary>Public constructor for <see cref="SmResourceSetRead"/></summary>
		/// <exception cref="System.ArgumentException"><paramref name="link"/> can not be EMPTY</exception> 
		public SmResourceSetRead(RdClientImpl client, StealthLink link) : base(client)
        {
			// An invalid link is rejected here, before any request can be started.
			if (!link.IsValid)
				throw new ArgumentException("link can not be EMPTY", nameof(link));
			this.sourceLink = link;
		}


		// AsStateMachine --------------------------------------------------------
		public event EventHandler Finish;
		public override string ToString()
		{
			return string.Format("SetRead({0})",  sourceLink);
		}

		void IStatusMachine.Start()
		{
			// A new native link is built from the stored StealthLink on each start.
			StartMethod(client.Client.ResourceSetReadStatus, new xClientAPI.eLink(sourceLink));
		}

	}
}
