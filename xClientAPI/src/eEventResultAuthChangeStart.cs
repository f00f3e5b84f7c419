/*
 * Carries the outcome of the check that starts a password change. It holds the request id, the
 * anti-brute-force reason and the raw next-try time, all fixed at construction.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of the current-password check that starts a password change.
	/// </summary>
	public class eEventResultAuthChangeStart : eClientEvent
	{
		/// <summary>
		/// Stored as passed in. The plain password-check event has no such id.
		/// </summary>
		protected int requestId;
		protected eAuthChangeStartResult result;
		protected eAntiBruteForceFailReason antiBruteForceFailReason;
		/// <summary>
		/// A raw ulong, returned by NextTryAvailableDateTime unchanged.
		/// </summary>
		protected ulong nextTryAvailableDateTime;
		public eEventResultAuthChangeStart(int _requestId, eAuthChangeStartResult _result, eAntiBruteForceFailReason _antiBruteForceFailReason, ulong _nextTryAvailableDateTime)
		{
			requestId = _requestId;
			result = _result;
			antiBruteForceFailReason = _antiBruteForceFailReason;
			nextTryAvailableDateTime = _nextTryAvailableDateTime;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_AUTH_CHANGE_START;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eAuthChangeStartResult Result()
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
