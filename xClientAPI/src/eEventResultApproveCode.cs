/*
 * Carries an approve-code check outcome with the anti-brute-force reason and the raw time when
 * another try is allowed. All three are fixed at construction and exposed through getters.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of an approve code check.
	/// </summary>
	public class eEventResultApproveCode : eClientEvent
	{
		protected eApproveCodeResult result;
		protected eAntiBruteForceFailReason antiBruteForceFailReason;
		/// <summary>
		/// A raw ulong as passed in, not a DateTime.
		/// </summary>
		protected ulong nextTryAvailableDateTime;
		public eEventResultApproveCode(eApproveCodeResult _result, eAntiBruteForceFailReason _antiBruteForceFailReason, ulong _nextTryAvailableDateTime)
		{
			result = _result;
			antiBruteForceFailReason = _antiBruteForceFailReason;
			nextTryAvailableDateTime = _nextTryAvailableDateTime;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_APPROVE_CODE;
		}
		public eApproveCodeResult Result()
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
