using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientAPI.StatusMachines;
using ClientTypes;
using NLog;
using xClientAPI;
using ILogger = NLog.ILogger;

namespace ClientAPI
{
    /// <summary>
    /// The client manager the add-in loads by name (Utils/ClientFactory): the core's library, its clients,
    /// the service ids of addresses, and the HTML a secured message carries.
    /// versionInfo is the text of the add-in's client_api_v1.set, lines "name=value" ('#' starts a comment):
    /// ServiceDir is the folder of the secure-mail service the core talks to (environment variables are
    /// expanded; empty puts it under the data dir).
    /// </summary>
    public class RdClientManagerImpl : RequestDispatcher, IRdClientManager, IRdEmailResources
    {
        private static readonly ILogger logger = LogManager.GetLogger(nameof(RdClientManagerImpl));
        private readonly string serviceDir;
        private readonly string machineName;
        private readonly List<RdClientImpl> clients = new List<RdClientImpl>();

        public RdClientManagerImpl(string versionInfo, string machineName, AppVersion addInVersion)
        {
            this.machineName = machineName;
            serviceDir = (versionInfo ?? "").Split('\n')
                .Select(l => l.Trim()).Where(l => !l.StartsWith("#") && l.Contains("="))
                .Where(l => l.Substring(0, l.IndexOf('=')).Trim() == "ServiceDir")
                .Select(l => Environment.ExpandEnvironmentVariables(l.Substring(l.IndexOf('=') + 1).Trim()))
                .LastOrDefault();
            ClientManager = new eClientManager();
            logger.Info($"RdClientManagerImpl(add-in {addInVersion}, machine {machineName}, service dir '{serviceDir}')");
        }

        internal eClientManager ClientManager { get; }
        internal override ILogger Logger => logger;

        public ManagerStateEnum State => ClientManager.State().ConvertEnumTo<eClientManagerState, ManagerStateEnum>();
        public bool CrashReportEnabled { set { logger.Info($"CrashReportsEnable({value}) => {ClientManager.CrashReportsEnable(value)}"); } }
        public IRdEmailResources EmailResourcesAccessor => this;

        /// <exception cref="InvalidOperationException">The core could not use the folders.</exception>
        public void InitSettings(string dataDir, string logDir)
        {
            var result = ClientManager.LibraryInit(dataDir, logDir, serviceDir, machineName);
            logger.Info($"LibraryInit({dataDir}, {logDir}) => {result}");
            if (result.IsFail())
            {
                throw new InvalidOperationException($"Client library init failed: {result}");
            }
        }

        /// <summary>
        /// The core keeps its own state as it changes, so there is nothing left to write.
        /// </summary>
        public void SaveSettings()
        {
            logger.Info("SaveSettings()");
        }

        /// <summary>
        /// Hands out the manager's events, then each client's.
        /// </summary>
        public void DispatchClientsEvents()
        {
            if (State != ManagerStateEnum.INITIALIZED)
            {
                return;
            }
            DispatchEvents(ClientManager.OutEventsDispatch, ClientManager.OutEventsRelease);
            RdClientImpl[] current;
            lock (clients)
            {
                current = clients.ToArray();
            }
            foreach (var client in current)
            {
                client.DispatchEvents(client.Client.OutEventsDispatch, client.Client.OutEventsRelease);
            }
        }

        public IResult<IRdClient> CreateClient(IClientKey key)
        {
            var result = ClientManager.ClientCreate(eAppTypeClient.OUTLOOK_ADDIN, key.ServiceId, key.Account, out var client);
            logger.Info($"CreateClient({key.GetKey()}) => {result}");
            if (result != eClientCreateResult.SUCCESS)
            {
                return result.AsResultCode().CreateError(key.GetKey()).Cast<IRdClient>();
            }
            var rdClient = new RdClientImpl(this, key, client);
            lock (clients)
            {
                clients.Add(rdClient);
            }
            return ((IRdClient)rdClient).CreateResult();
        }

        internal void DeleteClient(RdClientImpl client)
        {
            lock (clients)
            {
                clients.Remove(client);
            }
            ClientManager.ClientDelete(client.Client);
        }

        public void DeleteCache(IClientKey key)
        {
            logger.Info($"DeleteCache({key.GetKey()}) => {ClientManager.ResourceDeleteCache(key.ServiceId, key.Account)}");
        }

        public string ParseServiceId(StealthLink link)
        {
            var parsed = new eLink(link);
            return parsed.IsValid ? parsed.ServiceName : null;
        }

        public IResult<int> RefreshServices(IEnumerable<EmailAddress> emails, OperationResultHandler<IServices> operationResult)
        {
            return CreateRequest(new SmObtainServices(this, emails, operationResult)).Cast<int>();
        }

        /// <summary>
        /// The table that stands in a secured message's body: the logo, what the message is, its link, where
        /// to read about it and get a viewer, and the add-in version that sent it. Its text is the area named _original_area
        /// that a secured reply replaces with the original content.
        /// </summary>
        public string EmailHTMLTable(AppVersion version, StealthLink link, string logoCid, string httpLinkHelp, string httpLinkProject, string httpLinkApp)
        {
            return "<table cellpadding=\"8\" style=\"border:1px solid #c0c0c0;font-family:Segoe UI,Arial,sans-serif;font-size:10pt\">"
                + $"<tr><td><img src=\"cid:{logoCid.AddEscapeChars()}\" alt=\"\" /></td>"
                + "<td><a name=\"_original_area\">This message is secured: its content is kept by the secure-mail service and opens in Outlook with Outlook2016AddIn.<br />"
                + $"Link: {((string)link).AddEscapeChars()}</a><br />"
                + $"<a href=\"{httpLinkHelp.AddEscapeChars()}\">How to read it</a> | <a href=\"{httpLinkProject.AddEscapeChars()}\">About</a> | <a href=\"{httpLinkApp.AddEscapeChars()}\">Get the viewer</a></td></tr>"
                + $"<tr><td colspan=\"2\" style=\"color:#808080;font-size:8pt\">Outlook2016AddIn {version}</td></tr>"
                + "</table>";
        }

        public void Dispose()
        {
            RdClientImpl[] current;
            lock (clients)
            {
                current = clients.ToArray();
            }
            current.ToList().ForEach(c => c.Dispose());
            StopDispatchEvents();
            ReleaseCollections();
            ClientManager.Dispose();
        }
    }
}
