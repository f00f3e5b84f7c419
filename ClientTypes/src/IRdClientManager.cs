using System;
using System.Collections.Generic;

namespace ClientTypes
{
	/// <summary>
	/// Entry point of the client API: the add-in loads its implementation by name and creates
	/// one client per account through it. Client events are delivered only while
	/// DispatchClientsEvents is called.
	/// </summary>
	public interface IRdClientManager : ICancellableRequestDispatcher, IDisposable
	{
		ManagerStateEnum State { get; }
		bool CrashReportEnabled { set; }
		IRdEmailResources EmailResourcesAccessor { get; }

		void InitSettings(string dataDir, string logDir);
		void SaveSettings();
		void DispatchClientsEvents();

		IResult<IRdClient> CreateClient(IClientKey key);
		void DeleteCache(IClientKey key);
		/// <summary>
		/// The id of the service that issued the link; null for a link no service issued.
		/// </summary>
		string ParseServiceId(StealthLink link);
		IResult<int> RefreshServices(IEnumerable<EmailAddress> emails, OperationResultHandler<IServices> operationResult);
	}
}
