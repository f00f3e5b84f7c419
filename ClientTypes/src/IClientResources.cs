/*
 * Declares the resource side of a client. It covers uploading a buffer or a file to addresses
 * under given restrictions, and downloading, status, read marking, recall and delivery info by
 * StealthLink, plus events for delivery updates and resource destruction.
 */
using System;
using System.Collections.Generic;

namespace ClientTypes
{
	public interface IClientResources
	{
		/// <summary>
		/// Both overloads return an IResult&lt;int&gt;, the same type as the requestId that each
		/// upload callback receives.
		/// </summary>
		IResult<int> StartUpload(byte[] content, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions, 
			UploadLinkObtained  uploadLinkObtained, UploadProcessingHandler uploading, UploadCompleteHandler uploadComplete);
		IResult<int> StartUpload(string filePath, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions, 
			UploadLinkObtained uploadLinkObtained, UploadProcessingHandler uploading, UploadCompleteHandler uploadComplete);
		IResult GetResourceStatus(StealthLink link, OperationResultHandler<ResourceStatusInfo> operationResult);
		IResult StartDownload(StealthLink link, EmailAddress senderEmail, DownloadingHandler downloading, OperationResultHandler<ICryptocontent> downloadComplete);
		IResult StartDownload(StealthLink link, EmailAddress senderEmail, string fileName, DownloadingHandler downloading, OperationResultHandler<ICryptocontent> downloadComplete);
		IResult SetRead(StealthLink link);

		event EventHandler<EventArgs<StealthLink, DeliveryInfo>> DeliveryUpdate;
		event EventHandler<EventArgs<StealthLink, DateTime>> ResourceDestroy;
		/// <summary>
		/// One recall overload reports a DateTime in its result; the other takes a delayed recall
		/// time and reports a plain result.
		/// </summary>
		IResult StartRecall(StealthLink link, OperationResultHandler<DateTime> operationResult);
		IResult StartRecall(StealthLink link, DateTime recallDelayed, OperationResultHandler operationResult);

		IResult StartResourceInfoGet(StealthLink link, OperationResultHandler<DeliveryInfos> operationResult);
	}
}
