/*
 * Runs the password-restore flow as a chain of request and result events: a login start, a restore
 * start that sends an approve code, the code check, and finally setting the new credential. Each
 * request-start handler either ends the operation at once with a request-id error or moves the
 * operation status forward. Each result handler records an error or a status change, sets its own
 * progress flag, and calls CheckContinueWithStatus. That method resumes from the live client state
 * only while isStatusWait is set. Both outcomes end by invoking the optional operationResult
 * callback and then the Finish event.
 */
namespace ClientAPI.StatusMachines
{
	using ClientAPI.Interfaces;
	using ClientTypes;
	using System;
	using xClientAPI;

	/// <summary> State machine of restore authorization process </summary>
	internal partial class SmClientAuthRestore : ClientEventRouter, IStatusMachine,
	IEventHandler<eEventRequestStartResultLogin>, IEventHandler<eEventResultLoginStart>, IEventHandler<eEventUpdateClientState>,
	IEventHandler<eEventRequestStartResultAuthRestoreStart>, IEventHandler<eEventResultAuthRestoreStart>,
	IEventHandler<eEventRequestStartResultApproveCode>, IEventHandler<eEventResultApproveCode>,
	IEventHandler<eEventRequestStartResultAuthSet>, IEventHandler<eEventResultAuthSet>
	{
		/// <summary>
		/// The constructor rejects null for this handler and for startSetPasswordHandler, but
		/// operationResult may be null, so every call on it is null-conditional.
		/// </summary>
		private readonly StartCheckApproveCodeHandler startCheckApproveCode;
		private readonly StartSetPasswordHandler startSetPasswordHandler;
		private readonly OperationResultHandler operationResult;

		/// <summary>
		/// While true, the next CheckContinueWithStatus call reads the client state, passes it to
		/// ContinueWithStatus, and then clears the flag.
		/// </summary>
		private bool isStatusWait;
		/// <summary>
		/// Each flag is set by its result handler once that step has reported, whether the step
		/// succeeded or failed.
		/// </summary>
		private bool isLoginStart, isRestoreStart, isApproveCheck, isAuthSet;

		/// <summary>
		/// Holds the phone number mask only after a restore start that sent the approve code;
		/// otherwise it stays null.
		/// </summary>
		private string restorePhoneHint;
		/// <summary>
		/// Both versions are taken from the login start result, with AppVersion.Empty standing in
		/// when the event has none. RaiseSucceed builds the final result from them.
		/// </summary>
		private AppVersion verRequired;
		private AppVersion verRecommended;
		
		/// <summary>Public constructor for <see cref="SmClientAuthRestore"/></summary>
		/// <exception cref="System.ArgumentNullException">One of parameters is null</exception>
		public SmClientAuthRestore(RdClientImpl client, StartCheckApproveCodeHandler startCheckApproveCode, StartSetPasswordHandler startSetPasswordHandler, OperationResultHandler operationResult) : base(client)
		{
			if (startCheckApproveCode == null)
				throw new ArgumentNullException(nameof(startCheckApproveCode));

			if (startSetPasswordHandler == null)
				throw new ArgumentNullException(nameof(startSetPasswordHandler));

			this.startCheckApproveCode = startCheckApproveCode;
			this.startSetPasswordHandler = startSetPasswordHandler;
			this.operationResult = operationResult;
		}

		// AsStateMachine --------------------------------------------------------
		public event EventHandler Finish;
		public override string ToString()
		{
			return "AuthRestore";
		}

		// IEventHandler ---------------------------------------------------------
		void IEventHandler<eEventRequestStartResultLogin>.HandleEvent(eEventRequestStartResultLogin clientEvent)
		{
			int iRequestId = clientEvent.RequestId();

			if (!clientEvent.IsStarted())
			{
				RaiseFailed(iRequestId.CreateError(RequestId));
				return;
			}

			NextStatus(OperationStatusEnum.Started);
			return;
		}

		void IEventHandler<eEventResultLoginStart>.HandleEvent(eEventResultLoginStart clientEvent)
		{
			// The versions are read before the result is checked, so a failure error can carry
			// them too.
			verRequired = clientEvent.VersionRequired != null ? new AppVersion(clientEvent.VersionRequired) : AppVersion.Empty;
			verRecommended = clientEvent.VersionRecommended != null ? new AppVersion(clientEvent.VersionRecommended) : AppVersion.Empty;

			eEnteringStartResult result = clientEvent.Result;
			if (!result.IsSuccess())
			{
				// A NextTryDT of 0 means no retry time, and the error carries the versions only if
				// at least one is non-empty. A non-zero time gives a timed error, which also
				// carries the fail reason only for FAIL_BY_BLOCK.
				IResult error = (clientEvent.NextTryDT == 0UL)
						? (verRequired.IsEmpty && verRecommended.IsEmpty) ? result.AsResultCode().CreateError() : result.AsResultCode().CreateError(verRequired, verRecommended)
						: (clientEvent.AntiBruteForceFailReason == eAntiBruteForceFailReason.FAIL_BY_BLOCK) 
							? result.AsResultCode().CreateError(clientEvent.AntiBruteForceFailReason, clientEvent.NextTryDT.AsDateTime()) : result.AsResultCode().CreateError(clientEvent.NextTryDT.AsDateTime());
				RaiseFailed(error);
			}
			else
			{
				NextStatus(OperationStatusEnum.Processing);
			}

			// The flag and the state check run on both branches, so a pending state check still
			// happens after RaiseFailed.
			isLoginStart = true;
			CheckContinueWithStatus();
		}

		void IEventHandler<eEventUpdateClientState>.HandleEvent(eEventUpdateClientState clientEvent)
		{
			eClientState clientState = clientEvent.State();
			// Client state changes go straight to ContinueWithStatus, without the isStatusWait
			// gate that CheckContinueWithStatus applies.
			ContinueWithStatus(clientState);
		}

		void IEventHandler<eEventRequestStartResultAuthRestoreStart>.HandleEvent(eEventRequestStartResultAuthRestoreStart clientEvent)
		{
			int iRequestId = clientEvent.RequestId();

			// Unlike the other request-start handlers, a started restore request leaves the status
			// unchanged.
			if (!clientEvent.IsStarted())
			{
				RaiseFailed(iRequestId.CreateError(RequestId));
			}
		}

		void IEventHandler<eEventResultAuthRestoreStart>.HandleEvent(eEventResultAuthRestoreStart clientEvent)
		{
			eAuthRestoreStartResult result = clientEvent.Result();
			// Any outcome other than the code being sent is stored through SetResult and does not
			// finish the operation here. A non-zero next-try time is added to the error.
			if (result != eAuthRestoreStartResult.SUCCESS_APPROVE_CODE_SENT)
			{
				eAntiBruteForceFailReason failReason = clientEvent.AntiBruteForceFailReason();
				ulong nextTryDT = clientEvent.NextTryAvailableDateTime();
				if (nextTryDT > 0)
					SetResult(result.AsResultCode().CreateError(failReason, nextTryDT.AsDateTime()));
				else
					SetResult(result.AsResultCode().CreateError(failReason));
			}
			else
				restorePhoneHint = clientEvent.PhoneNumberMask();

			isRestoreStart = true;
			CheckContinueWithStatus();
		}

		void IEventHandler<eEventRequestStartResultApproveCode>.HandleEvent(eEventRequestStartResultApproveCode clientEvent)
		{
			int iRequestId = clientEvent.RequestId();
			if (!clientEvent.IsStarted())
			{
				RaiseFailed(iRequestId.CreateError(RequestId));
				return;
			}

			NextStatus(OperationStatusEnum.ApproveCode);
		}

		void IEventHandler<eEventResultApproveCode>.HandleEvent(eEventResultApproveCode clientEvent)
		{
			eApproveCodeResult result = clientEvent.Result();
			if (!result.IsSuccess())
			{
				eAntiBruteForceFailReason failReason = clientEvent.AntiBruteForceFailReason();
				ulong nextTryDT = clientEvent.NextTryAvailableDateTime();
				// A next-try time of 0 means no retry time is attached. As with restore start, the
				// failure is only stored and the operation is not finished here.
				if (nextTryDT == 0)
					SetResult(result.AsResultCode().CreateError(failReason));
				else
					SetResult(result.AsResultCode().CreateError(failReason, nextTryDT.AsDateTime()));
			}

			isApproveCheck = true;
			CheckContinueWithStatus();
		}

		void IEventHandler<eEventRequestStartResultAuthSet>.HandleEvent(eEventRequestStartResultAuthSet clientEvent)
		{
			int iRequestId = clientEvent.RequestId();

			if (!clientEvent.IsStarted())
			{
				RaiseFailed(iRequestId.CreateError(RequestId));
				return;
			}

			NextStatus(OperationStatusEnum.AuthSet);
		}

		void IEventHandler<eEventResultAuthSet>.HandleEvent(eEventResultAuthSet clientEvent)
		{
			eAuthSetResult result = clientEvent.Result();
			// A failed credential set finishes the operation, while success only moves the status
			// to Completing.
			if (!result.IsSuccess())
				RaiseFailed(result.AsResultCode().CreateError());
			else
				NextStatus(OperationStatusEnum.Completing);

			isAuthSet = true;
			CheckContinueWithStatus();
		}

		//  Service Methods ----------------------------------------------------------

		private void RaiseSucceed()
		{
			var result = verRequired.CreateResult(verRecommended);

			NextStatus(OperationStatusEnum.Successful);
			operationResult?.Invoke(result);
			Finish?.Invoke(this, EventArgs.Empty); // raise operation finished
		}

		/// <summary>Invoke <see cref="operationResult"/>, then Finish</summary>
		/// <param name="error">Error of <see cref="operationResult"/></param>
		/// <exception cref="System.Exception">Unknown reason for failed</exception>
		private void RaiseFailed(IResult error)
		{
			// A non-error result is refused with an exception, so the failed status is never
			// paired with a success value.
			if (!error.IsError())
				throw new Exception("Unknown reason for failed");
			
			// The status and the stored outcome are set before either callback runs.
			FailStatus();
			SetFinish(error);
			operationResult?.Invoke(error);
			Finish?.Invoke(this, EventArgs.Empty);
		}


		private void CheckContinueWithStatus()
		{
			if (!isStatusWait)
				return;

			// The state is read from the client at call time rather than taken from an event.
			eClientState clientState = client.Client.State();
			ContinueWithStatus(clientState);
			// The flag is cleared only after ContinueWithStatus returns, so if that call throws,
			// the flag stays set.
			isStatusWait = false;
		}
	}
}
