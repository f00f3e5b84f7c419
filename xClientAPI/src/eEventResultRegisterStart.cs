namespace xClientAPI
{
	/// <summary>
	/// Result of a registration start: on success the approve code went to the masked phone. On a refusal
	/// one of the two next-try times tells when to try again (0 when none applies).
	/// </summary>
	public class eEventResultRegisterStart : eClientEvent
	{
		public eEventResultRegisterStart(eEnteringStartResult result, bool isUserAlreadyRegistered, string phoneNumberMask, string versionRequired, string versionRecommended,
			ulong nextTryAntiBruteForceDT, ulong nextTryApproveCodeResendDT, eAntiBruteForceFailReason antiBruteForceFailReason)
		{
			Result = result;
			IsUserAlreadyRegistered = isUserAlreadyRegistered;
			PhoneNumberMask = phoneNumberMask;
			VersionRequired = versionRequired;
			VersionRecommended = versionRecommended;
			NextTryAntiBruteForceDT = nextTryAntiBruteForceDT;
			NextTryApproveCodeResendDT = nextTryApproveCodeResendDT;
			AntiBruteForceFailReason = antiBruteForceFailReason;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_REGISTER_START;
		}
		public eEnteringStartResult Result { get; }
		public bool IsUserAlreadyRegistered { get; }
		public string PhoneNumberMask { get; }
		public string VersionRequired { get; }
		public string VersionRecommended { get; }
		public ulong NextTryAntiBruteForceDT { get; }
		public ulong NextTryApproveCodeResendDT { get; }
		public eAntiBruteForceFailReason AntiBruteForceFailReason { get; }
	}
}
