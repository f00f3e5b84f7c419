/*
 * Uploads a byte array or an existing file to a list of addressees, reporting a link, progress and
 * the final outcome. Start issues ResourceUploadingStart. Request-id filtering in the base is off,
 * so each handler checks its event against RequestId, the obtained link or the current polling
 * request id. Once the start result brings a valid link, uploadLinkObtained is called and a timer
 * begins polling ResourceGetState, with processingRequestId allowing one query in flight. Progress
 * from pushed updates and from polling goes through RaiseProcessing, which drops repeats, and a
 * ResourceUpload result ends the machine with either the link or the error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using NLog;
using ClientTypes;
using xClientAPI;
using ClientAPI.Interfaces;

namespace ClientAPI.StatusMachines
{
    internal class SmResourceUpload : ClientEventRouter,
        IStatusMachine,
        IEventHandler<eEventRequestStartResultResourceUploadStart>,
        IEventHandler<eEventResultResourceUploadStart>,
        IEventHandler<eEventUpdateResourceStateUploading>,
        IEventHandler<eEventRequestStartResultResourceGetState>,
        IEventHandler<eEventResultResourceGetState>,
        IEventHandler<eEventResultResourceUpload>
    {
        /// <summary>
        /// Timer due time and period in milliseconds: the first poll comes 500 ms after the link
        /// arrives, then every 500 ms.
        /// </summary>
        const int PROCESSING_PERIOD = 500;

        /// <summary>
        /// Only one of content and filePath is set, depending on the constructor; Start and
        /// ToString choose the path by checking content for null.
        /// </summary>
        private readonly byte[] content;
        private readonly string filePath;
        private readonly IEnumerable<EmailAddress> addresses;
        private readonly RestrictionsEnum restrictions;
        /// <summary>
        /// Set from the upload start result and null until then.
        /// </summary>
        private eLink obtainedLink;
        private readonly UploadLinkObtained uploadLinkObtained;
        private readonly UploadProcessingHandler uploading;
        private readonly UploadCompleteHandler operationResult;

        /// <summary>
        /// Null until a link is obtained; after that, the link cast to StealthLink.
        /// </summary>
        protected StealthLink ObtainedLink { get { return (StealthLink)obtainedLink?.Link; } }

        /// <summary>
        /// Polling replies carry their own request ids, not RequestId, so the base filter is off
        /// and each handler filters itself.
        /// </summary>
        protected override bool IsEventsFilteredByRequestId { get { return false; } }

        /// <summary>
        /// The byte form requires non-empty content and at least one address. uploadLinkObtained is
        /// required in both constructors, while the other two callbacks may be null.
        /// </summary>
        internal SmResourceUpload(RdClientImpl client, byte[] content, IEnumerable<EmailAddress> addresses
            , RestrictionsEnum restrictions, UploadLinkObtained uploadLinkObtained
            , UploadProcessingHandler uploading, UploadCompleteHandler operationResult)
                : base(client)
        {
            if (content == null || content.Length == 0) throw new ArgumentException("'content' is blank", nameof(content));
            if (addresses == null || !addresses.Any()) throw new ArgumentException("'addresses' is blank", nameof(addresses));
            if (uploadLinkObtained == null) throw new ArgumentNullException(nameof(uploadLinkObtained));

            this.content = content;
            this.addresses = addresses;
            this.restrictions = restrictions;
            this.uploadLinkObtained = uploadLinkObtained;
            this.uploading = uploading;
            this.operationResult = operationResult;
        }

        internal SmResourceUpload(RdClientImpl client, string filePath, IEnumerable<EmailAddress> addresses
            , RestrictionsEnum restrictions, UploadLinkObtained uploadLinkObtained
            , UploadProcessingHandler uploading, UploadCompleteHandler operationResult)
                : base(client)
        {
            // The file must exist when the machine is built.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) throw new ArgumentException("'filePath' must be an exists file", nameof(filePath));
            if (uploadLinkObtained == null) throw new ArgumentNullException(nameof(uploadLinkObtained));

            this.filePath = filePath;
            this.addresses = addresses;
            this.restrictions = restrictions;
            this.uploadLinkObtained = uploadLinkObtained;
            this.uploading = uploading;
            this.operationResult = operationResult;
        }

        public event EventHandler Finish;

        void IStatusMachine.Start()
        {
            // Addresses are sent as their string forms.
            var addressees = addresses?.Select(a => a.ToString()).ToArray();
            if (content != null)
            {
                // The length is passed separately as a ulong; for example, a 3-byte array sends 3.
                StartMethod(client.Client.ResourceUploadingStart, content, (ulong)content.Length, addressees, restrictions.AsRestrictions());
            }
            else
            {
                StartMethod(client.Client.ResourceUploadingStart, filePath, addressees, restrictions.AsRestrictions());
            }
        }

        /// <summary>
        /// Disposing stops the polling timer before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) StopProcessingListener();
            base.Dispose(disposing);
        }

        public override string ToString()
        {
            // For example, three bytes to two addresses gives Upload(to: {a; b}, content[3],
            // restrictions:...); the tripled braces print one literal brace on each side.
            var what = content != null
                ? $"content[{content.Length}]"
                : $"file:{filePath}";
            var whom = string.Join("; ", addresses);

            return $"Upload(to: {{{whom}}}, {what}, restrictions:{restrictions.AsString()})";
        }

        void IEventHandler<eEventRequestStartResultResourceUploadStart>.HandleEvent(eEventRequestStartResultResourceUploadStart clientEvent)
        {
            // Only this upload's own request counts.
            if (clientEvent.RequestId() != RequestId) return;

            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(RequestId));
                return;
            }

            NextStatus(OperationStatusEnum.Started);
        }

        void IEventHandler<eEventResultResourceUploadStart>.HandleEvent(eEventResultResourceUploadStart clientEvent)
        {
            if (clientEvent.RequestId() != RequestId) return;

            var result = clientEvent.Result();
            if (result.IsSuccess())
            {
                // The link is stored before the validity check, so ObtainedLink is set even when
                // the start fails because the link is invalid.
                obtainedLink = clientEvent.Link();
                if (obtainedLink.IsValid)
                {
                    RaiseLinkObtained();
                }
                else
                {
                    RaiseFailed(TypesExt.ErrObtainedLinkInvalid);
                }
            }
            else
            {
                RaiseFailed(TypesExt.CreateError(result.AsResultCode(), RequestId));
            }
        }

        void IEventHandler<eEventUpdateResourceStateUploading>.HandleEvent(eEventUpdateResourceStateUploading clientEvent)
        {
            var resource = clientEvent.Resource();
            // Pushed uploading updates are matched by link, not by request id.
            if (!CustomExtensions.IsEqualLink(obtainedLink, resource.Link)) return;

            RaiseProcessing(resource);
        }

        void IEventHandler<eEventRequestStartResultResourceGetState>.HandleEvent(eEventRequestStartResultResourceGetState clientEvent)
        {
            var requestId = clientEvent.RequestId();
            // Only the reply to the outstanding poll matters; if that poll did not start, the id
            // is reset to -1 so the next tick asks again.
            if (processingRequestId != requestId) return;

            if (!clientEvent.IsStarted())
            {
                lock (lockProcessingTimer)
                {
                    processingRequestId = -1;
                }
            }
        }

        void IEventHandler<eEventResultResourceGetState>.HandleEvent(eEventResultResourceGetState clientEvent)
        {
            var requestId = clientEvent.RequestId();
            // Poll results are matched by link.
            if (!CustomExtensions.IsEqualLink(obtainedLink, clientEvent.Link())) return;

            var result = clientEvent.Result();
            var resource = clientEvent.Resource();
            // Progress is reported only on a successful result, but the state check below runs
            // either way.
            if (result.IsSuccess())
            {
                RaiseProcessing(resource);
            }

            var state = resource.UploadState;
            var processedRate = resource.ProcessedRate;

            // Polling stops only when the state is back to NONE and the rate is exactly 1. Any other
            // state keeps the timer running.
            if (state == eResourceStateUpload.NONE && processedRate == 1f)
            {
                StopProcessingListener();
                return;
            }

            // Any other answer frees the slot, so the next tick polls again.
            lock (lockProcessingTimer)
            {
                processingRequestId = -1;
            }
        }

        void IEventHandler<eEventResultResourceUpload>.HandleEvent(eEventResultResourceUpload clientEvent)
        {
            if (clientEvent.RequestId() != RequestId) return;

            var result = clientEvent.Result();
            // Only SUCCESS counts; any other value becomes an error from its result code.
            if (result == eResourceUploadResult.SUCCESS)
            {
                RaiseSuccess();
            }
            else
            {
                RaiseFailed(TypesExt.CreateError(result.AsResultCode()));
            }
        }

        /// <summary>
        /// Guards processingTimer and processingRequestId, which are shared between event handlers
        /// and timer callbacks on pool threads.
        /// </summary>
        private readonly object lockProcessingTimer = new object();
        private Timer processingTimer;
        /// <summary>
        /// A value of -1 means no poll is in flight; any other value is the request id of the
        /// awaited poll. It starts at 0, but StartProcessingListener resets it to -1 before the
        /// timer exists.
        /// </summary>
        private int processingRequestId;
        /// <summary>
        /// Last progress passed to uploading, kept so repeats can be skipped.
        /// </summary>
        private UploadProcessing currentProcessing;

        /// <summary>
        /// A tick issues a new ResourceGetState only when no earlier poll is pending, so slow
        /// replies make ticks skip rather than stack requests.
        /// </summary>
        private void Timer_ProcessingCallback(object objLink)
        {
            lock (lockProcessingTimer)
            {
                if (processingRequestId == -1)
                {
                    var link = (eLink)objLink;
                    processingRequestId = client.Client.ResourceGetState(link);
                    Logger.Debug($"> ResourceGetState({link.Link}) > requestId:{processingRequestId}");
                }
            }
        }

        private void StartProcessingListener()
        {
            lock (lockProcessingTimer)
            {
                // Stopping first drops any earlier timer; the nested lock is taken again by the
                // same thread, which C# lock allows.
                StopProcessingListener();

                // The link itself is the timer state and is passed back to each callback.
                if (obtainedLink.IsValid)
                {
                    processingTimer = new Timer(Timer_ProcessingCallback, obtainedLink, PROCESSING_PERIOD, PROCESSING_PERIOD);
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
                // Also marks no poll as in flight.
                processingRequestId = -1;
            }
        }

        private void RaiseSuccess()
        {
            NextStatus(OperationStatusEnum.Successful);

            // The final result carries the link obtained at start.
            operationResult?.Invoke(RequestId, TypesExt.CreateResult(ObtainedLink));
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseLinkObtained()
        {
            // The status becomes Processing once the link exists, and polling starts only after
            // the caller has received the link.
            NextStatus(OperationStatusEnum.Processing);

            uploadLinkObtained?.Invoke(RequestId, TypesExt.CreateResult(ObtainedLink));
            StartProcessingListener();
        }
        private void RaiseProcessing(eResource resource)
        {
            var state = resource.UploadState;
            var processedRate = resource.ProcessedRate;

            // The upload state is converted with Initializing as the given default.
            var processing = TypesExt.CreateProcessing(
                ObtainedLink,
                state.ConvertEnumTo(UploadStateEnum.Initializing),
                processedRate);
            // Pushed updates and poll replies can report the same progress, so uploading fires
            // only when the value changes.
            if (!processing.Equals(currentProcessing))
            {
                currentProcessing = processing;
                uploading?.Invoke(RequestId, processing);
            }
        }

        /// <summary>
        /// The failed status and the error are recorded before operationResult gets the request id
        /// and error and Finish fires.
        /// </summary>
        private void RaiseFailed(IResult error)
        {
            FailStatus();
            SetFinish(error);

            operationResult?.Invoke(RequestId, error);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }
    }
}
