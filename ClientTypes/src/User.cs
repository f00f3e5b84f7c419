namespace ClientTypes
{
	/// <summary>
	/// A recipient of a secure mail as the send checks it with the service: the result of the user
	/// check, the phone an external user is registered with and the result of that.
	/// </summary>
	public class User
	{
		public User(EmailAddress login)
		{
			Login = login;
			CheckResult = UserCheckResultEnum.Undefined;
		}

		public EmailAddress Login { get; }
		public string Phone { get; set; }
		public string ErrorCode { get; set; }
		public UserCheckResultEnum CheckResult { get; set; }
		public UserSetResultEnum SetResult { get; set; }

		/// <summary>
		/// Undefined stands for a check not yet answered.
		/// </summary>
		public bool IsCheckComplete { get { return CheckResult != UserCheckResultEnum.Undefined; } }
	}
}
