/*
 * Pairs the outcome of setting an external user's phone number with its request id.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of setting an external user's phone number.
	/// </summary>
	public class eEventResultUserPhoneNumberSet : eClientEvent
	{
		protected int requestId;
		protected eUserPhoneNumberSetResult result;
		public eEventResultUserPhoneNumberSet(int _requestId, eUserPhoneNumberSetResult _result)
		{
			requestId = _requestId;
			result = _result;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_USER_PHONE_NUMBER_SET;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eUserPhoneNumberSetResult Result()
		{
			return result;
		}
	}
}
