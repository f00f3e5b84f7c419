/*
 * Carries a password-check outcome with its anti-brute-force reason and the raw next-try time. All
 * are set once in the constructor and read through getters.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a password check.
	/// </summary>
	public class eEventResultAuthCheck : eClientEvent
	{
		protected eAuthCheckResult result;
		protected eAntiBruteForceFailReason antiBruteForceFailReason;
		/// <summary>
		/// A raw ulong, not a DateTime.
		/// </summary>
		protected ulong nextTryAvailableDateTime;
		public eEventResultAuthCheck(eAuthCheckResult _result, eAntiBruteForceFailReason _antiBruteForceFailReason, ulong _nextTryAvailableDateTime)
		{
			result = _result;
			antiBruteForceFailReason = _antiBruteForceFailReason;
			nextTryAvailableDateTime = _nextTryAvailableDateTime;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_AUTH_CHECK;
		}
		public eAuthCheckResult Result()
		{
			return result;
		}
		public eAntiBruteForceFailReason AntiBruteForceFailReason()
		{
			return antiBruteForceFailReason;
		}
		public ulong NextTryAvailableDateTime()
		{
			return nextTryAvailableDateTime;
		}
	}
}
