/*
 * Downloads one resource identified by a link and reports progress and the final content through
 * caller callbacks. Start issues the download request. Once the start result is SUCCESS, a
 * thread-pool timer polls the resource state every 500 ms. The final download result builds an
 * ICryptocontent from a memory buffer or a file path and passes it to downloadComplete.
 * processingTimer and processingRequestId are shared between event handlers and the timer thread,
 * and all access to them goes through lockProcessingTimer. Progress reaches the caller through the
 * downloading callback from both pushed state updates and poll results.
 */
using System;
using System.Threading;
using ClientAPI.Interfaces;
using ClientTypes;
using xClientAPI;

namespace ClientAPI.StatusMachines
{
	/// <summary>
	/// State machine 'ResourceDownload'
	/// </summary>
	internal class SmResourceDownload : ClientEventRouter, IStatusMachine
        , IEventHandler<eEventRequestStartResultResourceDownloadStart>
        , IEventHandler<eEventResultResourceDownloadStart>
        , IEventHandler<eEventUpdateResourceStateDownloading>
        , IEventHandler<eEventRequestStartResultResourceGetState>
        , IEventHandler<eEventResultResourceGetState>
        , IEventHandler<eEventResultResourceDownload>
    {
        #region Fields

        /// <summary>
        /// Both the timer's first due time and its repeat period, in milliseconds.
        /// </summary>
        private const int PROCESSING_PERIOD = 500;  // ms

        private readonly string senderEmail;
		private readonly eLink currentLink;
        private readonly string fileName;
		private readonly DownloadingHandler downloading;
		private readonly OperationResultHandler<ICryptocontent> downloadComplete;

        /// <summary>
        /// Guards processingTimer and processingRequestId, which the timer callback touches from a
        /// pool thread.
        /// </summary>
        private readonly object lockProcessingTimer = new object();
        private Timer processingTimer;
        /// <summary>
        /// Id of the outstanding state poll, or -1 when none is outstanding and the next tick may
        /// send one.
        /// </summary>
        private int processingRequestId;

        #endregion Fields


		#region Properties

        protected StealthLink CurrentLink
		{
            get { return (StealthLink) currentLink.Link; }
		}

        /// <summary>
        /// Returning false makes every handler do its own matching, by RequestId, by
        /// processingRequestId or by link.
        /// </summary>
        protected override bool IsEventsFilteredByRequestId
        {
            get { return false; }
        }

		#endregion Properties
		

		#region Constructors
		
		internal SmResourceDownload(RdClientImpl client
			, StealthLink link
            , string senderEmail
            , DownloadingHandler downloading
			, OperationResultHandler<ICryptocontent> downloadComplete)
            : base(client)
		{
            // link must be valid, senderEmail non-empty and downloadComplete non-null; downloading
            // is stored without a check.
            if (!link.IsValid) { throw new ArgumentException("'link' value can not be empty", "link"); }
            if (string.IsNullOrEmpty(senderEmail)) { throw new ArgumentException("'senderEmail' value can not be empty", "senderEmail"); }
            if (downloadComplete == null) { throw new ArgumentNullException("downloadComplete", "Callback function 'DownloadComplete' can not be null."); }


            this.senderEmail = senderEmail;
            currentLink = new eLink(link);
			this.downloading = downloading;
			this.downloadComplete = downloadComplete;
		}

        /// <summary>
        /// Same checks as the other constructor; fileName may be null, and Start then uses the
        /// overload without it.
        /// </summary>
        internal SmResourceDownload(RdClientImpl client
            , StealthLink link
            , string senderEmail
            , string fileName
            , DownloadingHandler downloading
            , OperationResultHandler<ICryptocontent> downloadComplete)
            : base(client)
        {
            if (!link.IsValid) { throw new ArgumentException("'link' value can not be empty", "link"); }
            if (string.IsNullOrEmpty(senderEmail)) { throw new ArgumentException("'senderEmail' value can not be empty", "senderEmail"); }
            if (downloadComplete == null) { throw new ArgumentNullException("downloadComplete", "Callback function 'DownloadComplete' can not be null."); }


            this.senderEmail = senderEmail;
            currentLink = new eLink(link);
            this.fileName = fileName;
            this.downloading = downloading;
            this.downloadComplete = downloadComplete;
        }

		#endregion Constructors


        #region Dispose

        /// <summary>
        /// The poll timer is stopped only on explicit disposal, before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopProcessingListener();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose


		#region Process

		public override string ToString()
		{
            // The doubled braces print literal braces around the sender address.
            return string.Format("Download(from: {{{0}}}, link:{1}, fileName:{2})", senderEmail, CurrentLink, fileName);
		}

        void IStatusMachine.Start()
        {
            // A null fileName selects the ResourceDownloadingStart overload without a file name.
            if (fileName == null)
            {
                StartMethod(client.Client.ResourceDownloadingStart, senderEmail, currentLink);
            }
            else
            {
                StartMethod(client.Client.ResourceDownloadingStart, senderEmail, currentLink, fileName);
            }
        }

        void IEventHandler<eEventRequestStartResultResourceDownloadStart>.HandleEvent(eEventRequestStartResultResourceDownloadStart clientEvent)
        {
            // Events for other requests are ignored.
            if (clientEvent.RequestId() != RequestId) { return; }

            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.Started);
            }
        }

        void IEventHandler<eEventResultResourceDownloadStart>.HandleEvent(eEventResultResourceDownloadStart clientEvent)
        {
            if (clientEvent.RequestId() != RequestId) { return; }

            eResourceDownloadStartResult result = clientEvent.Result();
            // A started download begins progress polling.
            if (result == eResourceDownloadStartResult.SUCCESS)
            {
                NextStatus(OperationStatusEnum.Processing);
                // Polling begins only after the status has moved to Processing.
                StartProcessingListener();
            }
            else
            {
                RaiseFailed(TypesExt.CreateError(result.AsResultCode(), RequestId));
            }
        }

		void IEventHandler<eEventUpdateResourceStateDownloading>.HandleEvent(eEventUpdateResourceStateDownloading clientEvent)
		{
			eResource resource = clientEvent.Resource();
			// Pushed progress is matched by link, not by request id.
			if (!currentLink.IsEqualLink(resource.Link)) { return; }

			RaiseProcessing(resource);
		}

        void IEventHandler<eEventRequestStartResultResourceGetState>.HandleEvent(eEventRequestStartResultResourceGetState clientEvent)
        {
            int requestId = clientEvent.RequestId();
            // Request-start results for other requests are ignored, including any while the id is
            // -1.
            if (processingRequestId != requestId) { return; }

            if (!clientEvent.IsStarted())
            {
                var state = client.State;
                // While the client reconnects a refused poll is not fatal: resetting the id to -1
                // lets the next timer tick send a new request.
                if (state == ClientStateEnum.Reconnecting)
                {
                    lock (lockProcessingTimer)
                    {
                        processingRequestId = -1;
                    }
                }
                else
                {
                    StopProcessingListener();
                    RaiseFailed(TypesExt.ErrConnectFail);
                }
            }            
        }

        void IEventHandler<eEventResultResourceGetState>.HandleEvent(eEventResultResourceGetState clientEvent)
        {
            eLink link = clientEvent.Link();
            int requestId = clientEvent.RequestId();
            // Poll results are matched by link alone, so progress can arrive even from a poll this
            // machine did not send.
            if (!currentLink.IsEqualLink(link)) { return; }
            
            eResourceGetStateResult result = clientEvent.Result();
            eResource resource = clientEvent.Resource();
            // Progress is raised only on success, but the download state below is checked either
            // way.
            if (result.IsSuccess())
            {
                RaiseProcessing(resource);
            }

            eResourceStateDownload stateDownload = resource.DownloadState;
            float processedRate = resource.ProcessedRate;
            // Polling stops once the state is back to NONE at a rate of exactly 1.0; otherwise the id
            // is reset so the timer issues another request.
            if (stateDownload == eResourceStateDownload.NONE && processedRate == 1.0f)
            {
                StopProcessingListener();
            }
            else
            {
                lock (lockProcessingTimer)
                {
                    processingRequestId = -1;
                }
            }
        }

		void IEventHandler<eEventResultResourceDownload>.HandleEvent(eEventResultResourceDownload clientEvent)
		{
			if (clientEvent.RequestId() != RequestId) { return; }

			eResource resource = clientEvent.Resource();
			eResourceDownloadResult result = clientEvent.Result();
			eResourceStateDownload stateDownload = resource.DownloadState;
			// On failure the error carries the resource's download state as an extra value.
			if (result != eResourceDownloadResult.SUCCESS)
			{
				RaiseFailed(TypesExt.CreateError(result.AsResultCode(), stateDownload));
			}
			else
			{
				byte[] buffer = clientEvent.Buffer();
				string filePath = clientEvent.FilePath();
				RestrictionsEnum restrictions = resource.Restrictions.GetRestrictions();
				ICryptocontent cryptocontent = null;
				// A non-null buffer means the content arrived in memory; otherwise it is taken
				// from the reported file path.
				if (buffer != null)
				{
					cryptocontent = TypesExt.CreateCryptocontent(buffer, restrictions);
				}
				else
				{
					cryptocontent = TypesExt.CreateCryptocontent(filePath, restrictions);
				}

				// A recalled resource passes its recall time along with the content.
				if (resource.IsRecalled)
				{
					cryptocontent.SetRecalled(resource.RecalledDT.AsDateTime(), false);
				}

				ulong recallDelayedDate = resource.RecallDelayedDateTime;
				// A zero delayed-recall time means none is set.
				if (recallDelayedDate != 0)
				{
					cryptocontent.SetRecallDelayed(recallDelayedDate.AsDateTime());
				}

				RaiseSucceed(cryptocontent);
			}
		}

        #endregion Process


        #region Processing Timer

        /// <summary>
        /// Runs on a thread-pool thread. Because the id stays set until a result resets it, at most
        /// one state request is outstanding. For example, the 500 ms tick sends request 7, later
        /// ticks skip while the id is 7, and the first tick after the result resets it to -1 sends
        /// a new one.
        /// </summary>
        private void Timer_ProcessingCallback(object objLink)
        {
            lock (lockProcessingTimer)
            {
                if (processingRequestId == -1)
                {
                    eLink link = (eLink) objLink;
                    processingRequestId = client.Client.ResourceGetState(link);
                    Logger.Debug(string.Format("> ResourceGetState({0}) > requestId:{1}", link.AsString(), processingRequestId));
                }
            }
        }

        private void StartProcessingListener()
        {
            lock (lockProcessingTimer)
            {
                // Stop also resets the id to -1, so the first tick sends a request; the nested
                // lock is allowed because Monitor locks are reentrant.
                StopProcessingListener();

                // The link object itself becomes the timer's state argument.
                if (currentLink.IsValid)
                {
                    processingTimer = new Timer(Timer_ProcessingCallback, currentLink, PROCESSING_PERIOD, PROCESSING_PERIOD);
                }
            }            
        }

        private void StopProcessingListener()
        {
            lock (lockProcessingTimer)
            {
                if (processingTimer != null)
                {
                    processingTimer.Dispose();
                    processingTimer = null;
                }
                // Reset even when no timer existed, leaving no poll considered outstanding.
                processingRequestId = -1;    
            }            
        }

        #endregion Processing Timer


		#region Raise Events (Succeed, Failed, Processing)

		private void RaiseProcessing(eResource resource)
		{
			eResourceStateDownload stateDownload = resource.DownloadState;
			// The rate is passed both to the state conversion and as the reported progress.
			float processedRate = resource.ProcessedRate;
			// DownloadStateEnum.Initializing is passed as the fallback when the state cannot be converted.
			downloading(TypesExt.CreateProcessing(stateDownload.ConvertEnumTo(processedRate, DownloadStateEnum.Initializing), processedRate));
		}

		private void RaiseSucceed(ICryptocontent result)
		{
			NextStatus(OperationStatusEnum.Successful);

			downloadComplete(TypesExt.CreateResult(result));
			Finish?.Invoke(this, EventArgs.Empty);
		}

		private void RaiseFailed(IResult error)
		{
			FailStatus();
			// The failing status and stored error are set before the callbacks run.
			SetFinish(error);

			// The error is cast to the content result type so it fits downloadComplete, which the
			// constructor guarantees is non-null.
			downloadComplete(TypesExt.Cast<ICryptocontent>(error));
			Finish?.Invoke(this, EventArgs.Empty);
		}

		#endregion Raise Events (Succeed, Failed, Processing)


		#region IDisposable

		public event EventHandler Finish;

		#endregion
	}
}
