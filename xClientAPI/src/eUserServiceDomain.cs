namespace xClientAPI
{
	/// <summary>
	/// A mail domain of a service, as offered to its users.
	/// </summary>
	public class eUserServiceDomain
	{
		internal eUserServiceDomain(string domain, string description, bool isPrefered)
		{
			Domain = domain;
			Description = description;
			IsPrefered = isPrefered;
		}
		public string Domain { get; }
		public string Description { get; }
		public bool IsPrefered { get; }
	}
}
