using System;
using System.Runtime.InteropServices;

namespace xClientAPI
{
	/// <summary>
	/// A resource link as the core hands it out: "service id/resource token". The service name is the part
	/// before the first '/'; a link longer than LINK_SIZE_MAX or without both parts is not valid.
	/// </summary>
	public class eLink : IDisposable
	{
		protected bool isValid;
		protected string serviceName;
		protected string link;

		public eLink(string _serializedExmp)
		{
			link = _serializedExmp;
			var separator = link?.IndexOf('/') ?? -1;
			isValid = separator >= (int)eLimits.SERVICE_NAME_MIN && separator <= (int)eLimits.SERVICE_NAME_MAX
				&& separator < link.Length - 1 && link.Length <= (int)eLimits.LINK_SIZE_MAX;
			serviceName = isValid ? link.Substring(0, separator) : null;
		}

		public eLink(eLink _link)
		{
			isValid = _link.isValid;
			serviceName = _link.serviceName;
			link = _link.link;
		}

		public string Link
		{
			get { return link; }
		}

		public bool IsValid
		{
			get { return isValid; }
		}

		public string ServiceName
		{
			get { return serviceName; }
		}

		#region IDisposable Implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
