/*
 * Carries the outcome of a password-restore start. With it come the masked phone number, the
 * anti-brute-force reason and two raw times, one for the next allowed try and one for the admin
 * permission request. Everything is set once in the constructor.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a password restore start: on success the approve code went to the masked phone.
	/// </summary>
	public class eEventResultAuthRestoreStart : eClientEvent
	{
		protected eAuthRestoreStartResult result;
		/// <summary>
		/// Kept exactly as received, so only the masked form is ever held here.
		/// </summary>
		protected string phoneNumberMask;
		protected eAntiBruteForceFailReason antiBruteForceFailReason;
		protected ulong nextTryAvailableDateTime;
		/// <summary>
		/// Set only through the constructor, like every other field, and returned unchanged as a
		/// raw ulong.
		/// </summary>
		protected ulong adminPermissionRequestDateTime;
		public eEventResultAuthRestoreStart(eAuthRestoreStartResult _result, string _phoneNumberMask, eAntiBruteForceFailReason _antiBruteForceFailReason, ulong _nextTryAvailableDateTime, ulong _adminPermissionRequestDateTime)
		{
			result = _result;
			phoneNumberMask = _phoneNumberMask;
			antiBruteForceFailReason = _antiBruteForceFailReason;
			nextTryAvailableDateTime = _nextTryAvailableDateTime;
			adminPermissionRequestDateTime = _adminPermissionRequestDateTime;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_AUTH_RESTORE_START;
		}
		public eAuthRestoreStartResult Result()
		{
			return result;
		}
		public string PhoneNumberMask()
		{
			return phoneNumberMask;
		}
		public eAntiBruteForceFailReason AntiBruteForceFailReason()
		{
			return antiBruteForceFailReason;
		}
		public ulong NextTryAvailableDateTime()
		{
			return nextTryAvailableDateTime;
		}
		public ulong AdminPermissionRequestDateTime()
		{
			return adminPermissionRequestDateTime;
		}
	}
}
