/*
 * Recalls one resource, either at once or at a scheduled date. Each constructor sets exactly one
 * of the two callbacks: the immediate form takes a DateTime result handler, and the scheduled form
 * takes a plain handler. Start converts the schedule into a native time and calls the client's
 * ResourceRecall. Request-start and result events end the operation through RaiseSucceed or
 * RaiseFailed, which invoke whichever callback is set and then raise Finish.
 */
namespace ClientAPI.StatusMachines
{
	using ClientAPI.Interfaces;
	using ClientTypes;
	using System;
	using xClientAPI;

	/// <summary>Recall resource for delivery</summary>
	internal class SmResourceRecall : ClientEventRouter, IStatusMachine, IEventHandler<eEventRequestStartResultResourceRecall>, IEventHandler<eEventResultResourceRecall>
    {
		private readonly StealthLink sourceLink;
		/// <summary>
		/// DateTime.MinValue marks a recall with no schedule; in that case ToString omits the date
		/// and Start sends 0.
		/// </summary>
		private readonly DateTime scheduledDate;

		private readonly OperationResultHandler<DateTime> recallResult;
		/// <summary>
		/// Only the scheduled constructor sets this, and only the immediate constructor sets
		/// recallResult.
		/// </summary>
		private readonly OperationResultHandler delayedResult;
		// Ctor ------------------------------------------------------------------

		/// <summary>Public constructor for <see cref="SmResourceRecall"/></summary>
		/// <exception cref="System.ArgumentException">Value of <paramref name="link"/> can not be EMPTY <seealso cref="eLink.IsEmpty"/></exception>
		public SmResourceRecall(RdClientImpl client, StealthLink link, OperationResultHandler<DateTime> operationResult) : base(client)
        {
			if (!link.IsValid)
				throw new ArgumentException("link can not be EMPTY", nameof(link));
			this.sourceLink		= link;
			this.scheduledDate	= DateTime.MinValue;
			this.recallResult	= operationResult;
		}

		/// <summary>Public constructor for <see cref="SmResourceRecall"/></summary>
		/// <exception cref="System.ArgumentException">Value of <paramref name="link"/> can not be EMPTY <seealso cref="eLink.IsEmpty"/></exception>
		public SmResourceRecall(RdClientImpl client, StealthLink link, DateTime scheduledDate, OperationResultHandler operationResult) : base(client)
        {
			if (!link.IsValid)
				throw new ArgumentException("link can not be EMPTY", nameof(link));
			this.sourceLink			= link;
			this.scheduledDate		= scheduledDate;
			this.delayedResult		= operationResult;
		}
		// AsStateMachine --------------------------------------------------------
		public event EventHandler Finish;
		public override string ToString()
		{
			string scheduledDatePart = scheduledDate == DateTime.MinValue ? "" : string.Format(", scheduled:{0}", scheduledDate);
			return string.Format("Recall({0}{1})", sourceLink, scheduledDatePart);
		}

		void IStatusMachine.Start()
		{
			// For example, the immediate constructor leaves scheduledDate at MinValue, so 0UL is
			// sent. A real date is converted with AsNativeDateTime.
			ulong delayedDateTime = scheduledDate == DateTime.MinValue ? 0UL : scheduledDate.AsNativeDateTime();
			StartMethod(client.Client.ResourceRecall, new eLink(sourceLink), delayedDateTime);
		}

		// IEventHandler ---------------------------------------------------------
		void IEventHandler<eEventRequestStartResultResourceRecall>.HandleEvent(eEventRequestStartResultResourceRecall clientEvent)
		{
			int iRequestId = clientEvent.RequestId();

			if (!clientEvent.IsStarted())
			{
				// DateTime.MinValue is the typed value carried by the error, since no recall time
				// exists.
				RaiseFailed(iRequestId.CreateError(this.RequestId).Cast(DateTime.MinValue));
				return;
			}

			NextStatus(OperationStatusEnum.Started);
		}

		void IEventHandler<eEventResultResourceRecall>.HandleEvent(eEventResultResourceRecall clientEvent)
		{
			eResourceRecallResult result = clientEvent.Result();
			if (!result.IsSuccess())
			{
				RaiseFailed(result.AsResultCode().CreateError(RequestId).Cast(DateTime.MinValue));
				return;
			}

			var resourceDT = clientEvent.RecalledDT();
			// A RecalledDT of 0 falls back to scheduledDate. An immediate recall that reports 0
			// therefore returns DateTime.MinValue.
			RaiseSucceed((resourceDT == 0) ? scheduledDate.CreateResult() : resourceDT.AsDateTime().CreateResult());
		}

		//  Service Methods ----------------------------------------------------------

		private void RaiseSucceed(IResult<DateTime> result)
		{
			NextStatus(OperationStatusEnum.Successful);
			// At most one of these two calls does anything, because each constructor fills only
			// one of the callbacks.
			recallResult?.Invoke(result); // report in a new way
			delayedResult?.Invoke(result); // report as delayed
			Finish?.Invoke(this, EventArgs.Empty); // raise operation finished
		}

		private void RaiseFailed(IResult<DateTime> error)
		{
			FailStatus();
			SetFinish(error);
			recallResult?.Invoke(error); // report in a new way
			delayedResult?.Invoke(error); // report as delayed
			Finish?.Invoke(this, EventArgs.Empty);
		}
	}
}
