/*
 * Event reporting that a resource was destroyed; it adds no data to eEventResourceBase and reports
 * the E_NTF_RESOURCE_DESTROY type.
 */
using System.Runtime.ExceptionServices;

namespace xClientAPI;

public class eEventNtfResourceDestroy : eEventResourceBase
{
	public eEventNtfResourceDestroy(eResource resource) : base(resource)
	{
	}

	public override eEventType Type()
	{
		return eEventType.E_NTF_RESOURCE_DESTROY;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			base.Dispose(true);
		}
		else
		{
			base.Dispose(false);
		}
	}
}
