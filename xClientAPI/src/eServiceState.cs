namespace xClientAPI
{
	/// <summary>
	/// Implicit values are OBSOLETE 0, BLOCKED 1, OK 2, READ_ONLY 3; the default is OBSOLETE.
	/// </summary>
	public enum eServiceState
	{
		// don't change values, it's value is the same as in the library C
		OBSOLETE,
		BLOCKED,
		OK,
		READ_ONLY
	}
}
