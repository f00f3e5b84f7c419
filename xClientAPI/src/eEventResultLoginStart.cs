namespace xClientAPI
{
	/// <summary>
	/// Result of a login start; NextTryDT is when a refused login may try again (0 when none applies).
	/// </summary>
	public class eEventResultLoginStart : eClientEvent
	{
		public eEventResultLoginStart(eEnteringStartResult result, string versionRequired, string versionRecommended, ulong nextTryDT, eAntiBruteForceFailReason antiBruteForceFailReason)
		{
			Result = result;
			VersionRequired = versionRequired;
			VersionRecommended = versionRecommended;
			NextTryDT = nextTryDT;
			AntiBruteForceFailReason = antiBruteForceFailReason;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_LOGIN_START;
		}
		public eEnteringStartResult Result { get; }
		public string VersionRequired { get; }
		public string VersionRecommended { get; }
		public ulong NextTryDT { get; }
		public eAntiBruteForceFailReason AntiBruteForceFailReason { get; }
	}
}
