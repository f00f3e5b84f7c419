/*
 * Fetches delivery info for one resource link and reports the outcome once. Start passes the
 * stored native link to the client's ResourceDeliveryInfosGet. The request-start event then either
 * fails the operation or marks it Started. The result event is matched against the stored link and
 * ends the operation through RaiseSucceed or RaiseFailed. Both set the status, store the final
 * result, invoke the optional callback and raise Finish, in that order.
 */
namespace ClientAPI.StatusMachines
{
	using ClientAPI.Interfaces;
	using ClientTypes;
	using System;
	using xClientAPI;

	/// <summary> State machine of Get Resource Delivery Info process </summary>
	internal class SmResourceGetDeliveryInfo : ClientEventRouter, IStatusMachine, IEventHandler<eEventRequestStartResultResourceInfosGet>, IEventHandler<eEventResultResourceInfosGet>
    {
		/// <summary>
		/// This native copy of the link is built once and used both to send the request and to
		/// match result events.
		/// </summary>
		private readonly eLink sourceLink;
		private readonly OperationResultHandler<DeliveryInfos> operationResult;
		
		protected StealthLink SourceLink => (StealthLink)sourceLink.Link;

		//  c-tor -----------------------------------------------------------------

		/// <summary>Internal constructor for <see cref="SmResourceGetDeliveryInfo"/></summary>
		/// <exception cref="System.ArgumentException"><paramref name="link"/>is empty</exception>
		internal SmResourceGetDeliveryInfo(RdClientImpl client, StealthLink link, OperationResultHandler<DeliveryInfos> operationResult) : base(client)
        {
			// An invalid link is rejected before any native copy is made.
			if (!link.IsValid) throw new ArgumentException("link can not be empty", "link");

			sourceLink = new(link);
			this.operationResult = operationResult;
        }

		// AsStateMachine --------------------------------------------------------
		public event EventHandler Finish;
		public override string ToString()
        {
			return string.Format("GetDeliveryInfo({0})", SourceLink);
        }

		void IStatusMachine.Start()
		{
			StartMethod(client.Client.ResourceDeliveryInfosGet, sourceLink);
		}

		// IEventHandler ---------------------------------------------------------
		void IEventHandler<eEventRequestStartResultResourceInfosGet>.HandleEvent(eEventRequestStartResultResourceInfosGet clientEvent)
        {
			int iRequestId = clientEvent.RequestId();
			if (!clientEvent.IsStarted())
			{				
				RaiseFailed(iRequestId.CreateError(this.RequestId));
				return;
			}
			NextStatus(OperationStatusEnum.Started);
        }

		void IEventHandler<eEventResultResourceInfosGet>.HandleEvent(eEventResultResourceInfosGet clientEvent)
		{
			eLink evtLink = clientEvent.Link();

			// Results for any other link are ignored and leave this operation open.
			if (!sourceLink.IsEqualLink(evtLink))
				return;

			eResourceInfosGetResult infosResult = clientEvent.Result();
			if (!infosResult.IsSuccess())
			{
				RaiseFailed(infosResult.AsResultCode().CreateError(SourceLink));
				return;
			}

			// If the event has no info list, infos is null, and that null is still passed on as a
			// success.
			DeliveryInfos infos = clientEvent.ResourceDeliveryInfos()?.GetInfos();

			RaiseSucceed(infos);
		}



		//  Service Methods ----------------------------------------------------------
		private void RaiseSucceed(DeliveryInfos infos)
        {
			NextStatus(OperationStatusEnum.Successful);
			var result = infos.CreateResult();
			SetFinish(result);
			operationResult?.Invoke(result);
			Finish?.Invoke(this, EventArgs.Empty); // raise operation finished
        }

		/// <summary>Invoke <see cref="operationResult"/>, then Finish</summary>
		/// <param name="error">Error of <see cref="operationResult"/></param>
		private void RaiseFailed(IResult error)
        {
			FailStatus();
			SetFinish(error);
			// The untyped error is cast to the DeliveryInfos result type that the callback
			// expects.
			operationResult?.Invoke(error.Cast<DeliveryInfos>());
			Finish?.Invoke(this, EventArgs.Empty);
		}
	}
}
