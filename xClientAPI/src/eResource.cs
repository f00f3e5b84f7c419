namespace xClientAPI
{
	/// <summary>
	/// A stored resource as the client sees it. Dates are the core's raw values (see TypesExt.AsDateTime).
	/// </summary>
	public class eResource
	{
		internal eResource(ulong resourceId, eLink link, eResourceStateUpload uploadState, eResourceStateDownload downloadState, float processedRate,
			bool isRead, bool isRecalled, ulong recalledDT, ulong recallDelayedDateTime, eRestrictions restrictions)
		{
			ResourceId = resourceId;
			Link = link;
			UploadState = uploadState;
			DownloadState = downloadState;
			ProcessedRate = processedRate;
			IsRead = isRead;
			IsRecalled = isRecalled;
			RecalledDT = recalledDT;
			RecallDelayedDateTime = recallDelayedDateTime;
			Restrictions = restrictions;
		}

		public ulong ResourceId { get; }
		public eLink Link { get; }
		public eResourceStateUpload UploadState { get; }
		public eResourceStateDownload DownloadState { get; }
		/// <summary>Share of the current upload or download done, 0 to 1.</summary>
		public float ProcessedRate { get; }
		public bool IsRead { get; }
		public bool IsRecalled { get; }
		public ulong RecalledDT { get; }
		/// <summary>Time of a scheduled recall; 0 when none is scheduled.</summary>
		public ulong RecallDelayedDateTime { get; }
		public eRestrictions Restrictions { get; }
	}
}
