// Stand-in for the native client core library ResourceDownload: the raw data of its out-events and of the
// objects they carry, as the native library hands them to its wrapper (xClientAPI turns them into eEvent*).
// Event types, states and result codes are the names of the native enums.
using System.Xml.Serialization;

namespace ResourceDownload
{
	/// <summary>
	/// One out-event. Type names the event; each type fills only the fields of its own payload.
	/// </summary>
	public sealed class iEvent
	{
		public string Type;
		public int RequestId;
		public bool IsStarted;
		public string Result;
		/// <summary>Client state, or service mode.</summary>
		public string State;
		/// <summary>Anti-brute-force fail reason, or service read-only reason.</summary>
		public string Reason = "INVALID";
		public ulong NextTryDT, NextTryResendDT;
		/// <summary>Recall time, or the time an admin permission was requested.</summary>
		public ulong DateTime;
		public bool IsUserAlreadyRegistered;
		public string Link, PhoneMask, VersionRequired, VersionRecommended, FilePath;
		public byte[] Buffer;
		public iResource Resource;
		public iDeliveryInfo[] DeliveryInfos;
		public iServiceIdResult[] ServiceIds;
	}

	/// <summary>A stored resource as one client sees it.</summary>
	public sealed class iResource
	{
		public ulong Id;
		public string Link;
		public string UploadState = "NONE", DownloadState = "NONE";
		public float ProcessedRate;
		public bool IsRead, IsRecalled;
		public ulong RecalledDT, RecallDelayedDT;
		/// <summary>eRestriction mask: copy 1, forward 2, reply 4.</summary>
		public int Restrictions;
	}

	public sealed class iDeliveryInfo
	{
		public string Addressee, DeviceInfo, Location, Status, AppType;
		public ulong DateTime;

		internal iDeliveryInfo Copy() => (iDeliveryInfo)MemberwiseClone();
	}

	/// <summary>The services found for one e-mail address.</summary>
	public sealed class iServiceIdResult
	{
		public string Email, Result, ServiceId;
		public iUserService[] Services;
	}

	public sealed class iUserService
	{
		public string ServiceId, UserType;
		public iDomain[] Domains;
	}

	/// <summary>A domain of a service, as it stands in the service directory.</summary>
	public sealed class iDomain
	{
		[XmlAttribute("name")] public string Domain;
		[XmlAttribute("description")] public string Description;
		[XmlAttribute("prefered")] public bool IsPrefered;
	}

	public sealed class iClientInfo
	{
		public string AppType, ServiceId, Login, UserType;
		public bool Registered;
		public iDomain[] Domains;
		public ulong LimitResource, PasswordMin, PasswordMax;
	}
}
