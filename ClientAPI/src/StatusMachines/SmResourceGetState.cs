/*
 * Fetches the status of one resource link. Start sends the stored native link to the client's
 * ResourceGetState. A request that fails to start ends the operation at once, while one that
 * starts leaves the status unchanged. The result event is matched against the stored link,
 * converted to a ResourceStatusInfo on success or to an error built with the request id, and
 * finishes the operation. Finishing means the status change, SetFinish, the optional callback and
 * the Finish event.
 */
namespace ClientAPI.StatusMachines
{
    using ClientAPI.Interfaces;
    using ClientTypes;
    using System;
    using xClientAPI;

    /// <summary> State machine of Get Resource State process </summary>
    internal class SmResourceGetState : ClientEventRouter, IStatusMachine, IEventHandler<eEventRequestStartResultResourceGetState>, IEventHandler<eEventResultResourceGetState>
    {
		/// <summary>
		/// The native link, created once in the constructor, is used both for the request and for
		/// matching results.
		/// </summary>
		private readonly eLink sourceLink;
		private readonly OperationResultHandler<ResourceStatusInfo> operationResult;
		
		
		protected StealthLink SourceLink => (StealthLink)sourceLink.Link;
		
		// Ctor ------------------------------------------------------------------

		/// <summary>Internal constructor for <see cref="SmResourceGetState"/></summary>
		/// <exception cref="System.ArgumentException"><paramref name="link"/> is empty</exception>
		internal SmResourceGetState(RdClientImpl client, StealthLink link, OperationResultHandler<ResourceStatusInfo> operationResult) : base(client)
        {
			if (!link.IsValid) throw new ArgumentException("'link' is invalid", nameof(link));

			sourceLink = new(link);
			this.operationResult = operationResult;
        }

		// AsStateMachine --------------------------------------------------------
		public event EventHandler Finish;
		public override string ToString()
        {
			return string.Format("GetState({0})", SourceLink);
        }

		void IStatusMachine.Start()
		{
			StartMethod(client.Client.ResourceGetState, sourceLink);
		}

		// IEventHandler ---------------------------------------------------------
		void IEventHandler<eEventRequestStartResultResourceGetState>.HandleEvent(eEventRequestStartResultResourceGetState clientEvent)
        {
			int iRequestId = clientEvent.RequestId();
			if (!clientEvent.IsStarted())
			{
				RaiseFailed(iRequestId.CreateError(this.RequestId));
				return;
			}
		}

		void IEventHandler<eEventResultResourceGetState>.HandleEvent(eEventResultResourceGetState clientEvent)
		{
			eLink evtLink = clientEvent.Link();
			// Results for other links are ignored without finishing.
			if (!sourceLink.IsEqualLink(evtLink))
				return;

			eResourceGetStateResult result = clientEvent.Result();
			if (result.IsSuccess())
				RaiseSucceed(clientEvent.Resource().AsResourceInfo().CreateResult());
			else
				RaiseFailed(result.AsResultCode().CreateError(RequestId));
		}

		//  Service Methods ----------------------------------------------------------
		private void RaiseFailed(IResult error)
		{
			FailStatus();
			SetFinish(error);
			operationResult?.Invoke(error.Cast<ResourceStatusInfo>());
			Finish?.Invoke(this, EventArgs.Empty);
		}

		private void RaiseSucceed(IResult<ResourceStatusInfo> result)
        {
			NextStatus(OperationStatusEnum.Successful);
			SetFinish(result);
			operationResult?.Invoke(result);
			Finish?.Invoke(this, EventArgs.Empty); // raise operation finished
        }
    }
}
