/*
 * Two-state registration flag, with OFF as 0 and ON as 1 by implicit numbering.
 */
namespace xClientAPI
{
	public enum eRegistrationStatus
	{
		OFF,
		ON
	}
}
