/*
 * Result event for a resource download request, carrying the request id, the downloaded bytes, a
 * file path and a result code alongside the resource held by eEventResourceBase. The values are
 * set in the constructor and read back through accessor methods, and Dispose passes its flag
 * unchanged to the base.
 */
using System.Runtime.ExceptionServices;

namespace xClientAPI;

public class eEventResultResourceDownload : eEventResourceBase
{
	public eEventResultResourceDownload(int requestId, byte[] buffer, string filePath, eResourceDownloadResult result, eResource resource) : base(resource)
	{
		this.requestId = requestId;
		this.buffer = buffer;
		this.filePath = filePath;
		this.result = result;
	}

	public override eEventType Type()
	{
		return eEventType.E_RESULT_RESOURCE_DOWNLOAD_COMPLETE;
	}

	public int RequestId()
	{
		return this.requestId;
	}

	public string FilePath()
	{
		return this.filePath;
	}

	public byte[] Buffer()
	{
		return this.buffer;
	}

	public eResourceDownloadResult Result()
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
	protected byte[] buffer;
	protected string filePath;
	protected eResourceDownloadResult result;
}
