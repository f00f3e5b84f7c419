namespace xClientAPI
{
	/// <summary>
	/// Implicit values are UNKNOWN 0, READ_WRITE 1, READ_ONLY 2; reordering changes them.
	/// </summary>
	public enum eServiceMode
	{
		// don't change values, it's value is the same as in the library C
		UNKNOWN,

		READ_WRITE,
		READ_ONLY,
	}
}
