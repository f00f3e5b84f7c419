/*
 * Holds only the outcome of setting a password. It has no request id.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of setting a password.
	/// </summary>
	public class eEventResultAuthSet : eClientEvent
	{
		protected eAuthSetResult result;
		public eEventResultAuthSet(eAuthSetResult _result)
		{
			result = _result;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_AUTH_SET;
		}
		public eAuthSetResult Result()
		{
			return result;
		}
	}
}
