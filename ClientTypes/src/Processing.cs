using System;

namespace ClientTypes
{
	public struct DownloadProcessing : IDownloadProcessing
	{
		public DownloadProcessing(DownloadStateEnum state, float rate)
		{
			State = state;
			Rate = rate;
		}

		public DownloadStateEnum State { get; }
		public float Rate { get; }

		/// <summary>
		/// Rate is shown with at most two decimals: 0.456 gives "0.46" and 1 gives "1".
		/// </summary>
		public override string ToString() { return $"{State}:{Rate:0.##}"; }
	}

	public struct UploadProcessing : IUploadProcessing, IEquatable<UploadProcessing>
	{
		public UploadProcessing(StealthLink obtainedLink, UploadStateEnum state, float rate)
		{
			ObtainedLink = obtainedLink;
			State = state;
			Rate = rate;
		}

		public StealthLink ObtainedLink { get; }
		public UploadStateEnum State { get; }
		public float Rate { get; }

		public bool Equals(UploadProcessing other) { return ObtainedLink == other.ObtainedLink && State == other.State && Rate == other.Rate; }
		public override bool Equals(object obj) { return obj is UploadProcessing other && Equals(other); }
		/// <summary>
		/// Every field that Equals compares feeds the hash, mixed as (link * 31 + state) * 31 +
		/// rate.
		/// </summary>
		public override int GetHashCode() { return (ObtainedLink.GetHashCode() * 31 + State.GetHashCode()) * 31 + Rate.GetHashCode(); }
		public override string ToString() { return $"{ObtainedLink}, {State}:{Rate:0.##}"; }
	}

	/// <summary>
	/// What the service reports about a resource; RecalledDate is set once it is recalled.
	/// </summary>
	public class ResourceStatusInfo
	{
		public ResourceStatusEnum Status { get; set; }
		public DownloadStateEnum DownloadState { get; set; }
		public float ProcessedRate { get; set; }
		public bool IsRead { get; set; }
		/// <summary>
		/// A null value means the resource has not been recalled.
		/// </summary>
		public DateTime? RecalledDate { get; set; }
		/// <summary>
		/// This date is not nullable, so an unset value reads as default(DateTime).
		/// </summary>
		public DateTime RecallDelayedDate { get; set; }
	}

	/// <summary>
	/// Downloaded content, held in memory or in a file as Type tells.
	/// </summary>
	public interface ICryptocontent
	{
		CryptocontentTypeEnum Type { get; }
		byte[] Content { get; }
		string FilePath { get; }
		RestrictionsEnum Restrictions { get; set; }
		DateTime? RecalledDate { get; }
		DateTime? RecallDelayed { get; }

		/// <summary>
		/// Marks the content recalled; with clearContent its bytes are dropped as well.
		/// </summary>
		void SetRecalled(DateTime recalledDate, bool clearContent);
		void SetRecallDelayed(DateTime recallDelayed);
	}

	internal class Cryptocontent : ICryptocontent
	{
		internal Cryptocontent(byte[] content, string filePath, RestrictionsEnum restrictions)
		{
			// Non-null bytes make the content a Buffer even when a path is given too. Null bytes
			// make it a File.
			Type = content != null ? CryptocontentTypeEnum.Buffer : CryptocontentTypeEnum.File;
			Content = content;
			FilePath = filePath;
			Restrictions = restrictions;
		}

		public CryptocontentTypeEnum Type { get; }
		public byte[] Content { get; private set; }
		public string FilePath { get; }
		public RestrictionsEnum Restrictions { get; set; }
		public DateTime? RecalledDate { get; private set; }
		public DateTime? RecallDelayed { get; private set; }

		public void SetRecalled(DateTime recalledDate, bool clearContent)
		{
			// The date is set whether or not the content is kept.
			RecalledDate = recalledDate;
			if (clearContent)
			{
				// Type stays Buffer, so recalled content can report Buffer while Content is null.
				Content = null;
			}
		}

		public void SetRecallDelayed(DateTime recallDelayed)
		{
			RecallDelayed = recallDelayed;
		}
	}
}
