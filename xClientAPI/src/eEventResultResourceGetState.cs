/*
 * Result event for a resource state query, pairing the request id with an eLink and a result code
 * on top of the resource held by eEventResourceBase. The constructor assigns the fields, getters
 * expose them, and Dispose passes its flag straight to the base.
 */
using System.Runtime.ExceptionServices;

namespace xClientAPI;

public class eEventResultResourceGetState : eEventResourceBase
{
	public eEventResultResourceGetState(int requestId, eLink link, eResourceGetStateResult result, eResource resource) : base(resource)
	{
		this.requestId = requestId;
		this.link = link;
		this.result = result;
	}

	public override eEventType Type()
	{
		return eEventType.E_RESULT_RESOURCE_GET_STATE;
	}

	public int RequestId()
	{
		return this.requestId;
	}

	public eLink Link()
	{
		return this.link;
	}

	public eResourceGetStateResult Result()
	{
		return this.result;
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

	protected int requestId;
	protected eLink link;
	protected eResourceGetStateResult result;
}
