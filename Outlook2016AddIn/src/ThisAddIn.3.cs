/*
 * Connects Outlook events, ribbon callbacks, settings panes and registry watchers to a dictionary
 * of secure-mail clients keyed by ClientKey, where each entry pairs account info with a live
 * client. Clients is deserialized lazily from settings through ClientsManager. AttachClient
 * subscribes to each client's events, and DetachClient and ReleaseClient undo that and dispose the
 * client. Client callbacks and state changes fan out by interface type to the listeners in
 * UpdatableList through ApplyOnlyForTypes. A 50 ms WinForms timer runs deferred initialization,
 * theme refresh, compose-controller event handling and client event dispatch on the thread that
 * owns the message loop. Cached values such as the Outlook accounts, the UI culture and the
 * current account are reset by watchers or by client state changes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Helpers;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.OutlookWrappers;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.UI;
using Outlook2016AddIn.Utils;
using ClientTypes;
using Exception = System.Exception;

namespace Outlook2016AddIn
{
  [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
  public sealed partial class ThisAddIn
  {
    /// <summary>
    /// Logger wrapper, created on first access over the NLog logger named "ThisAddIn". Every static
    /// and instance member here logs through it.
    /// </summary>
    private static ILogger Logger
    {
      get
      {
        if (logger == null)
        {
          // The session banner is written only in the branch that creates the wrapper, so it
          // appears once per created logger and not on every access.
          logger = new LoggerWrap(NLog.LogManager.GetLogger("ThisAddIn"));

          logger.Info("===============================================================================================");
          logger.Info(string.Format("Start new Session ({0:s})", DateTime.Now));
          logger.Info("");
        }

        return logger;
      }
    }

    /// <summary>
    /// Read once from the executing assembly's version and cached in a nullable field.
    /// ThisAddIn_VersionUpdated compares it against a fixed threshold.
    /// </summary>
    internal AppVersion Version
    {
      get
      {
        if (!version.HasValue)
        {
          version = new AppVersion(Assembly.GetExecutingAssembly().GetName().Version);
        }

        return version.Value;
      }
    }
    internal static string ProductName
    {
      get
      {
        // The ?? with an assignment caches the assembly name on the first read, so later reads
        // skip reflection.
        return productName ?? (productName = Assembly.GetExecutingAssembly().GetName().Name);
      }
    }

    private static string SettingFileName
    {
      get { return "user.config"; }
    }

    /// <summary>
    /// Created on first access without a lock. Every pane method below goes through this single
    /// manager.
    /// </summary>
    internal PaneManager PaneManager
    {
      get
      {
        return paneManager ?? (paneManager = new PaneManager());
      }
    }
    /// <summary>
    /// Uses double-checked locking on lockOutlookAccounts. OutlookAccountsWatcher_Changed sets the
    /// field back to null under the same lock, so the next read after a registry change reloads the
    /// list.
    /// </summary>
    internal List<ClientTypes.EmailAddress> OutlookAccounts
    {
      get
      {
        if (outlookAccounts == null)
        {
          lock (lockOutlookAccounts)
          {
            // The second null check stops a thread that waited on the lock from loading the list
            // again after another thread has already filled it.
            if (outlookAccounts == null)
            {
              try
              {
                var outlookVersion = Globals.ThisAddIn?.Application?.Version;
                // Keeps only the major part of Outlook's version string: "16.0.0.1234" has its
                // first dot at index 2, so Substring(0, 2) gives "16". A string with no dot is
                // used as it is.
                var dot = outlookVersion.IndexOf('.');
                var version = dot < 0 ? outlookVersion : outlookVersion.Substring(0, dot);
                // The registry read is keyed by both the major version and the current profile
                // name, so each profile gets its own account list.
                var profileName = this.Application.Session.CurrentProfileName;
                outlookAccounts = RegistryHelper.ReadOutlookAccounts(version, profileName);
                Logger.Debug("Load OutlookAccounts(" + string.Join("; ", outlookAccounts.ToArray()) + ")");
              }
              catch (Exception ex)
              {
                Logger.Error("Load OutlookAccounts: " + ex.ToString());
                // On failure the field stays null, so the next access tries the registry read
                // again instead of caching a failure.
                throw;
              }
            }
          }
        }

        return outlookAccounts;
      }
    }
    /// <summary>
    /// Office's UI language ID, turned into a CultureInfo and cached. ChangeLocalization falls back
    /// to it when no explicit culture is chosen.
    /// </summary>
    private CultureInfo DefaultCulture
    {
      get
      {
        if (defCulture == null)
        {
          int lcid = this.Application.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI);

          defCulture = CultureInfo.GetCultureInfo(lcid);
        }
        return defCulture;
      }
    }

    /// <summary>
    /// Unlike ClientsManager, this check never creates the manager. It is true only when a creation
    /// attempt has already succeeded.
    /// </summary>
    internal bool IsClientManagerReady
    {
      get
      {
        return managerResult != null && !managerResult.IsError();
      }
    }
    /// <summary>
    /// The manager result is created once, and an error result is cached, so a failed creation is
    /// never retried. Each read in the error state throws with the stored error code.
    /// </summary>
    internal IRdClientManager ClientsManager
    {
      get
      {
        // No new manager is created while the add-in is closing.
        if (managerResult == null && !isClosing)
        {
          // lazy initialization
          managerResult = Utils.ClientFactory.CreateManager();
        }

        // end in error state
        if (managerResult.IsError())
        {
          // The error counter counts down only while the event timer exists. The timer's tick
          // reads ClientsManager on every run, so stopping it ends the repeated failing access.
          if (eventHandleTimer != null)
          {
            --ClientsManagerErrorCounter;

            // Decrement happens before the test. For example, a counter starting at 2 goes 2→1,
            // 1→0 and 0→-1, so the timer is released on the third failing read.
            if (ClientsManagerErrorCounter < 0)
            {
              ReleaseEventHandler();
            }
          }
          throw new Exception(managerResult.ErrorCode);
        }

        return managerResult.Value;
      }
    }

    /// <summary>
    /// Account-to-client map, built on first access from the XML stored in settings under
    /// lockClients, with a double check like OutlookAccounts. Methods that look up clients all read
    /// through this property.
    /// </summary>
    internal Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> Clients
    {
      get
      {
        if (clients == null)
        {
          lock (lockClients)
          {
            if (clients == null)
            {
              // lazy initialization
              clients = ParseClients(Settings.Default.RegisteredAccountsXmlSerialized);
            }
          }
        }
        return clients;
      }
    }

    /// <summary>
    /// Resolved lazily from the account address of the active explorer's current folder. It stays
    /// null when there is no explorer, no folder or no valid address, so the next read tries again.
    /// </summary>
    internal IAccountInfo CurrentAccountInfo
    {
      get
      {
        // lazy create
        if (currentAccountInfo == null)
        {
          // WithComCleanup wraps the COM objects so the using blocks release them even when
          // resolution ends early.
          using (var explorer = this.Application.ActiveExplorer().WithComCleanup())
          {
            if (explorer.Resource != null)
            {
              using (var folder = explorer.Resource.CurrentFolder.WithComCleanup())
              {
                lock (lockCurrentAccountInfo)
                {
                  var accountName = folder.Resource == null ? EmailAddress.Empty : folder.Resource.GetAccountAddressForFolder();
                  // The null check is repeated inside the lock so that a value set meanwhile by
                  // StateChangedUpdatables or UpdateCurrentAccountInfo is not overwritten.
                  if (accountName.IsValid && currentAccountInfo == null)
                  {
                    this.UpdateCurrentAccountInfo(accountName);
                  }
                }
              }
            }
          }
        }
        return currentAccountInfo;
      }
    }
    /// <summary>
    /// Read from settings on every call, with no cache, so a change made in the settings pane
    /// affects the next GetMailSecureState call at once.
    /// </summary>
    private static bool GetShowContentInstantly
    {
      get { return Settings.Default.ShowContentInstantly; }
    }

    /// <summary>
    /// Startup only starts the event timer. The remaining initialization runs later on a timer
    /// tick, when the initialization flag is set.
    /// </summary>
    private void ThisAddIn_Startup(object sender, EventArgs e)
    {
      this.InitEventHandler();
    }
    private void ThisAddIn_VersionUpdated(object sender, EventArgs<AppVersion> e)
    {
      Logger.Info(string.Format("Version Updated from ({0})", e.Value));
      if (this.Version >= AppVersion.Parse("1.3.0.79"))
      {
        Settings.Default.Version = this.Version;
        Settings.Default.LimitMb_TransferAsFile = 15;
        Settings.Default.LimitKb_ForAttach = 102400;

      }
    }

    /// <summary>
    /// Shutdown and Outlook's Quit both run the same release routine.
    /// </summary>
    private void ThisAddIn_Shutdown(object sender, EventArgs e)
    {
      ReleaseThisAddIn();
    }
    private void ThisAddIn_Quit()
    {
      ReleaseThisAddIn();
    }

    /// <summary>
    /// Any existing watcher is released first, so repeated calls never leave two watchers
    /// subscribed. The watcher is keyed by Outlook's major version, worked out as in
    /// OutlookAccounts.
    /// </summary>
    private void InitThemeWatcher()
    {
      if (themeWatcher != null)
      {
        ReleaseThemeWatcher();
      }

      var outlookVersion = Globals.ThisAddIn?.Application?.Version;
      var dot = outlookVersion.IndexOf('.');
      var version = dot < 0 ? outlookVersion : outlookVersion.Substring(0, dot);

      themeWatcher = RegistryHelper.CreateThemeWatcher(version);
      // Подписаться на события
      themeWatcher.RegChanged += new EventHandler(ThemeWatcher_Changed);
      themeWatcher.Error += new ErrorEventHandler(RegistryMonitor_Error);
      // Включить наблюдения
      themeWatcher.Start();
    }
    /// <summary>
    /// Unsubscribing with a new delegate works because delegates compare equal when their target
    /// and method match. After this the watcher is disposed and the field cleared, so calling this
    /// again does nothing.
    /// </summary>
    private void ReleaseThemeWatcher()
    {
      if (themeWatcher != null)
      {
        // Отменить подписку
        themeWatcher.RegChanged -= new EventHandler(ThemeWatcher_Changed);
        themeWatcher.Error -= new ErrorEventHandler(RegistryMonitor_Error);
        themeWatcher.Dispose();
        themeWatcher = null;
      }
    }
    /// <summary>
    /// Watches the registry accounts of the current profile. Any change clears the cached
    /// OutlookAccounts list instead of reloading it directly.
    /// </summary>
    private void InitOutlookAccountsWatcher()
    {
      if (outlookAccountsWatcher != null)
      {
        ReleaseOutlookAccountsWatcher();
      }

      var outlookVersion = Globals.ThisAddIn?.Application?.Version;
      var dot = outlookVersion.IndexOf('.');
      var version = dot < 0 ? outlookVersion : outlookVersion.Substring(0, dot);
      var profileName = this.Application.Session.CurrentProfileName;

      // Uses the same major-version and profile-name keys as the OutlookAccounts getter, so the
      // watcher covers the data that getter reads.
      outlookAccountsWatcher = RegistryHelper.CreateOutlookAccountsWatcher(version, profileName);
      // Подписаться на события
      outlookAccountsWatcher.RegChanged += new EventHandler(OutlookAccountsWatcher_Changed);
      outlookAccountsWatcher.Error += new ErrorEventHandler(RegistryMonitor_Error);
      // Включить наблюдения
      outlookAccountsWatcher.Start();
    }
    private void ReleaseOutlookAccountsWatcher()
    {
      if (outlookAccountsWatcher != null)
      {
        // Отменить подписку
        outlookAccountsWatcher.RegChanged -= new EventHandler(OutlookAccountsWatcher_Changed);
        outlookAccountsWatcher.Error -= new ErrorEventHandler(RegistryMonitor_Error);
        outlookAccountsWatcher.Dispose();
        outlookAccountsWatcher = null;
      }
    }

    private void ThisAddIn_Disposed(object sender, EventArgs e)
    {
      Logger.Info(string.Format("ThisAddIn_Disposed({0})", e));
    }

    /// <summary>
    /// Office calls this to get the ribbon. The ribbon is created and its four callbacks wired only
    /// once, and later calls return the same instance.
    /// </summary>
    protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
    {
      if (ribbon == null)
      {
        ribbon = new UI.Ribbon();
        ribbon.ControlClick += Ribbon_ControlClick;
        ribbon.GetControlPressed += Ribbon_PressedTest;
        ribbon.GetControlEnabled += Ribbon_EnabledTest;
        ribbon.GetControlVisible += Ribbon_VisibleTest;
      }
      return ribbon;
    }
    /// <summary>
    /// Detaches exactly the four handlers that CreateRibbonExtensibilityObject attached, then drops
    /// the reference so the Invalidate methods become no-ops.
    /// </summary>
    private void ReleaseRibbon()
    {
      if (ribbon == null)
      {
        return;
      }

      using (Logger.EnterFunction("ReleaseRibbon"))
      {
        ribbon.ControlClick -= Ribbon_ControlClick;
        ribbon.GetControlPressed -= Ribbon_PressedTest;
        ribbon.GetControlEnabled -= Ribbon_EnabledTest;
        ribbon.GetControlVisible -= Ribbon_VisibleTest;
        ribbon = null;
      }
    }

    /// <summary>
    /// Maps a ribbon control id to an action. Most actions are queued through
    /// EmailViewController.StartAsync against the active view controller instead of running inside
    /// the ribbon callback. Unknown ids are ignored, and any exception is logged and swallowed.
    /// </summary>
    private void Ribbon_ControlClick(object sender, EventArgs<string> e)
    {
      try
      {
        switch (e.Value)
        {
          case "btnAccounts":
            EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowAccountsPane);
            break;
          case "btnSettings":
          case "btnHomeSettings":
            EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowSettingsPane);
            break;
          case "btnFeedback":
            this.OpenFeedbackPage();
            break;
          case "btnSupport":
            this.OpenSupportPage();
            break;
          case "btnHelp":
            this.OpenHelpPage();
            break;
          case "btnAbout":
            EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowAboutPane);
            break;
          case "btnSecureBar":
            {
              // Toggle buttons raise two-value args whose second value is the new pressed state.
              // It is copied into a local before the deferred lambda captures it.
              var pressed = ((EventArgs<string, bool>)e).SecondValue;
              EmailViewController.StartAsync(
                  this.GetActiveViewController(),
                  () => { this.ComposingSecureBarClick(pressed); });
            }
            break;
          case "btnDetails":
            {
              var pressed = ((EventArgs<string, bool>)e).SecondValue;
              EmailViewController.StartAsync(
                this.GetActiveViewController(),
                () => { this.ViewDetailsBarClick(pressed); });
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }
    }

    /// <summary>
    /// e.Pressed is left unchanged when there is no active view or compose controller, so Office
    /// keeps its default state.
    /// </summary>
    private void Ribbon_PressedTest(object sender, GetPressedEventArgs e)
    {
      switch (e.Id)
      {
        case "btnDetails":
          {
            var viewController = this.GetActiveViewController();
            if (viewController != null)
            {
              e.Pressed = viewController.GetDetailsVisibled();
            }
          }
          break;
        case "btnSecureBar":
          {
            var composeController = this.GetActiveComposeController();
            if (composeController != null)
            {
              e.Pressed = composeController.GetSecureBarVisibled();
            }
          }
          break;
      }
    }
    /// <summary>
    /// Visibility rules: the Details button needs a secure mail whose state is known and not access
    /// denied. The compose groups are hidden while sending. Quick steps and respond menus are
    /// hidden for secure mail. Exceptions are logged and leave e.Visible as Office supplied it.
    /// </summary>
    private void Ribbon_VisibleTest(object sender, GetVisibleEventArgs e)
    {
      try
      {
        switch (e.Id)
        {
          case "btnDetails":
            {
                // GetActiveEmail can return null, and a using block over null is allowed and
                // disposes nothing.
                using (var mailItem = this.GetActiveEmail())
                {
                  SecureMailStateEnum state = SecureMailStateEnum.smsUndefined;

                  if (mailItem != null && mailItem.Resource != null && mailItem.Resource.CheckSecure())
                  {
                    IAccountInfo info;
                    state = this.GetMailSecureState(mailItem.Resource, out info);
                  }

                  // Non-secure mail never leaves smsUndefined, so, for example, an ordinary
                  // message hides the button. A secure message in smsDownloading shows it.
                  e.Visible = state != SecureMailStateEnum.smsUndefined && state != SecureMailStateEnum.smsAccessDenied;
                }
            }
            break;

          // запрет кнопки отправки в окне прочтения
          case "GroupIncludeMainTab":
          case "GroupClipboard":
          case "GroupBasicText":
          case "GroupInclude":
          case "GroupInsertIllustrations":
            {
              // Outside a compose window there is no compose controller, so these groups stay
              // visible in the normal way.
              var composeController = this.GetActiveComposeController();
              if (composeController != null)
              {
                e.Visible = !composeController.CheckSending();
              }
              else
              {
                 e.Visible = true;
              }
            }
            break;
          // запрет ответа и пересылки для зашифрованных писем
          case "GroupQuickSteps":
          case "RespondActionsMenu":
            {
              using (var mailItem = this.GetActiveEmail())
              {
                if (mailItem != null && mailItem.Resource != null && mailItem.Resource.CheckSecure())
                {
                  e.Visible = false;
                }
                else
                {
                  e.Visible = true;
                }
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex.ToString());
      }
    }
    /// <summary>
    /// Enable rules that go with VisibleTest. btnSecureBar needs an active compose controller, and
    /// Details is enabled only in smsInfo, so a message still downloading shows a disabled button
    /// until the ribbon is invalidated.
    /// </summary>
    private void Ribbon_EnabledTest(object sender, GetEnabledEventArgs e)
    {
      try
      {
        switch (e.Id)
        {
          case "btnSecureBar":
            {
              var composeController = this.GetActiveComposeController();
              e.Enabled = composeController != null;
            }
            break;
          case "btnDetails":
            {
                using (var mailItem = this.GetActiveEmail())
                {
                  var state = SecureMailStateEnum.smsUndefined;
                  if (mailItem != null && mailItem.Resource != null && mailItem.Resource.CheckSecure())
                  {
                    IAccountInfo info;
                    state = this.GetMailSecureState(mailItem.Resource, out info);
                  }

                  e.Enabled = state == SecureMailStateEnum.smsInfo;
                }
            }
            break;

          // запрет пересылки для зашифрованных писем
          case "RespondActionsMenu":
          case "ForwardAsAttachment":
            {
              using (var mailItem = this.GetActiveEmail())
              {
                if (mailItem != null && mailItem.Resource != null && mailItem.Resource.CheckSecure())
                {
                  e.Enabled = false;
                }
                else
                {
                  e.Enabled = true;
                }
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex.ToString());
      }
    }

    /// <summary>
    /// Makes Office query Ribbon_VisibleTest again for the compose groups. The ids must match the
    /// case labels there, or the group keeps its old visibility.
    /// </summary>
    internal void InvalidateComposingControls()
    {
      if (ribbon != null)
      {
        // запрет кнопки отправки в окне прочтения
        ribbon.InvalidateControl("GroupIncludeMainTab");
        ribbon.InvalidateControl("GroupClipboard");
        ribbon.InvalidateControl("GroupBasicText");
        ribbon.InvalidateControl("GroupInclude");
        ribbon.InvalidateControl("GroupInsertIllustrations");
      }
    }
    /// <summary>
    /// Makes Office query the pressed, visible and enabled callbacks again for the secure-mail
    /// controls after a mail state change.
    /// </summary>
    internal void InvalidateRibbonControls()
    {
      if (ribbon != null)
      {
        ribbon.InvalidateControl("btnDetails");
        ribbon.InvalidateControl("btnSecureBar");

        ribbon.InvalidateControl("RespondActionsMenu");
        ribbon.InvalidateControl("ForwardAsAttachment");
        ribbon.InvalidateControl("GroupQuickSteps");
      }
    }

    /// <summary>
    /// Listeners are told first, and then the entry id is added to or removed from
    /// emailHiddenStates. GetMailSecureState reports smsHidden for any id in that collection. The
    /// Contains checks keep at most one entry per id.
    /// </summary>
    internal void SetHiddenState(string entryId, bool hidden)
    {
      if (hidden)   Logger.Debug("> HideContent(" + entryId + ")");
      else          Logger.Debug("> ShowContent(" + entryId + ")");

      this.ApplyOnlyForTypes<IResourceEventsListener>(u => u.UpdateHiddenState(entryId, hidden));
      if (hidden)
      {
        if (!emailHiddenStates.Contains(entryId))
        {
          emailHiddenStates.Add(entryId);
        }
      }
      else
      {
        if (emailHiddenStates.Contains(entryId))
        {
          emailHiddenStates.Remove(entryId);
        }
      }
    }
    /// <summary>
    /// Passes a keyed warning to every IResourceEventsListener, with no filtering.
    /// </summary>
    internal void ShowWarningUpdatables(string key, string message)
    {
      this.ApplyOnlyForTypes<IResourceEventsListener>(u => u.ShowWarning(key, message));
    }

    /// <summary>
    /// A null contentManager selects the one-argument pane initialization, and otherwise the pane
    /// gets both the mail proxy and the content manager.
    /// </summary>
    internal SpEmailDetails ShowEmailDetailsPane(
      Interfaces.ISecuredMailProxy mailItem,
      Interfaces.IContentManager contentManager,
      object window = null)
    {
      Logger.Info(string.Format("Show pane: Email details({0})", mailItem));
      if (contentManager == null)
        return PaneManager.ShowPane<SpEmailDetails, Interfaces.ISecuredMailProxy>(mailItem, window);
      else
        return PaneManager.ShowPane<SpEmailDetails, Interfaces.ISecuredMailProxy, Interfaces.IContentManager>(mailItem, contentManager, window);
    }

    /// <summary>
    /// Central reaction to a client state change. The first Connected state starts the idle timer,
    /// listeners are notified, and the cached current account is swapped for the newer info about
    /// the same account.
    /// </summary>
    internal void StateChangedUpdatables(IAccountInfo info)
    {
      if (info.ClientState == ClientStateEnum.Connected && idleTimer == null)
      {
        // The idleTimer == null test means only a Connected state arriving while no timer runs
        // starts one. The timer is set to null again after idle logout, so it restarts on the next
        // connect.
        this.EnableIdleWaiting();
      }

      this.ApplyOnlyForTypes<IClientEventsListener>(u => u.StateChanged(info));

      // EqualTo matches the same account, and !Equals means the info object changed. Reading
      // CurrentAccountInfo here may resolve it lazily from the active explorer first.
      if (info != null && info.EqualTo(this.CurrentAccountInfo) && !this.CurrentAccountInfo.Equals(info))
      {
        lock (lockCurrentAccountInfo)
        {
          if (!this.CurrentAccountInfo.Equals(info))
          {
            currentAccountInfo = info;
          }
        }
      }

      // On Disconnecting, the download links of this client key are cleared and the delivery info
      // controllers are released, beyond what the listeners do.
      if (info.ClientState == ClientStateEnum.Disconnecting)
      {
        // дополнительная зачистка
        ContentManagers.DownloadContentManager.ClearLinks(info.GetKey());
        Controllers.DeliveryInfoController.ReleaseControllers();
      }
    }
    /// <summary>
    /// Tells every IDownloadListener that a download for this resource key has started, with no
    /// per-client filtering.
    /// </summary>
    private void StartDownloadUpdatables(ResourceKey key)
    {
      this.ApplyOnlyForTypes<IDownloadListener>(u => u.Start(key));
    }

    /// <summary>
    /// Works out a mail's secure state in stages: account lookup, base state from the account,
    /// then, for connected accounts only, hidden mails, running or finished downloads, and optional
    /// instant loading. accountInfo is set to null before the argument check, so it is assigned on
    /// every exit, including the throw.
    /// </summary>
    internal Utils.SecureMailStateEnum GetMailSecureState(
      Microsoft.Office.Interop.Outlook.MailItem mailItem,
      out IAccountInfo accountInfo)
    {
      accountInfo = null;

      if (mailItem == null)
        throw new ArgumentNullException("mailItem", "mailItem can not be [null]");

      // аккаунт
      accountInfo = this.GetAccount(mailItem, connected: false, registered: false);
      if (accountInfo == null)
      {
        return Utils.SecureMailStateEnum.smsNotSupported;
      }
      var state = accountInfo.GetSecureState();

      // загрузчик
      if (accountInfo.ClientState== ClientStateEnum.Connected)
      {
        // заблокированные письма
        var entryId = mailItem.EntryID;
        if (entryId != null && emailHiddenStates.Contains(entryId))
          return Utils.SecureMailStateEnum.smsHidden;

        var stealthLink = mailItem.GetStealthLink(false);
        var resourceKey = new ResourceKey(accountInfo.GetKey(), stealthLink);

        // возможно для этой ссылки уже идет загрузка
        if (stealthLink.IsValid)
        {
          // A download manager already exists for this account and link. Its state takes priority
          // over the account's base state.
          var manager = DownloadContentManager.Get(resourceKey);
          if (manager != null)
          {
            // контент еще не обработан, выведем его обработку
            if (manager.IsProcessing)
              return Utils.SecureMailStateEnum.smsDownloading;

            // A recalled message is reported as recalled only to recipients. The sender still gets
            // smsInfo.
            if (manager.Cryptocontent.IsRecalled && !manager.IsSender)
              return Utils.SecureMailStateEnum.smsRecalled;

            return Utils.SecureMailStateEnum.smsInfo;
          }
        }

        var useContentSetting = GetShowContentInstantly;

        // состояние ещё не определено
        if (useContentSetting && state == Utils.SecureMailStateEnum.smsNotLoaded)
        {
          // загружаем контент для того чтобы прочитать его состояние
          var sender = mailItem.GetSenderSmtpAddress();
          this.StartDownload(resourceKey, (string)sender);

          return Utils.SecureMailStateEnum.smsDownloading;
        }
      }

      return state;
    }
    /// <summary>
    /// Picks the best account in order: connected, then registered, then a new placeholder in
    /// NotInit and NotRegistered state. With no company, lookups match on the address alone. With a
    /// company, they use the exact company and address key.
    /// </summary>
    internal IAccountInfo GetActualAccount(EmailAddress accountAddress, string company = null)
    {
      Logger.Debug("GetActualAccount("+accountAddress+")");

      // The flags here make each lookup return null when nothing matches, so the fallbacks below
      // can run. The both-false lookup would return a placeholder instead.
      IAccountInfo info = company == null ?
       this.GetAccount(accountAddress, isConnected: true, isRegistered: false) :
       this.GetAccount(company, accountAddress, connected: true, isRegistered: true);

      if (info == null)
      {
        info = company == null ?
         this.GetAccount(accountAddress, isConnected: false, isRegistered: true) :
         this.GetAccount(company, accountAddress, connected: false, isRegistered: true);
      }

      if (info == null)
      {
        if (company == null)
          info = new AccountInfoHelper()
          {
            Account = (string)accountAddress,
            ClientState = ClientStateEnum.NotInit,
            RegisterState = RegistrationStatusEnum.NotRegistered
          };
        else
          info = new AccountInfoHelper()
          {
            Company = company,
            Account = (string)accountAddress,
            ClientState = ClientStateEnum.NotInit,
            RegisterState = RegistrationStatusEnum.NotRegistered
          };
      }
      return info;
    }

    /// <summary>
    /// If a manager for the key is already processing, listeners are only told again that the
    /// download started. Otherwise the client for key.Client starts a download whose progress and
    /// completion callbacks carry the resource key. An unknown client does nothing.
    /// </summary>
    internal void StartDownload(ResourceKey key, string senderEmail)
    {
      Logger.Info(string.Format("Start download: ({0})", key));
      var manager = DownloadContentManager.Get(key);
      if (manager != null && manager.IsProcessing)
      {
        // контент еще не обработан, выведем его обработку
        this.StartDownloadUpdatables(key);
      }
      else
      {
        KeyValuePair<IAccountInfo, IRdClient> pair;
        if (this.Clients.TryGetValue(key.Client, out pair))
        {
          Logger.Debug(string.Format("-> Start download: before client StartDownload(key:{0}, sender:'{1}')", key, senderEmail));
          var res = pair.Value.StartDownload(key.Link, (ClientTypes.EmailAddress)senderEmail,
            processing => this.RdClient_DownloadProcessing(key, processing),
            res1 => this.RdClient_DownloadComplete(key, res1));
          // An immediate error goes through RdClient_DownloadComplete, so listeners receive a
          // synchronous failure the same way as an asynchronous one.
          if (res.IsError())
          {
            Logger.Debug(string.Format("-> Start download: error: {0}", res));
            this.RdClient_DownloadComplete(key, res.Cast<ICryptocontent>());
          }
          else
          {
            Logger.Debug(string.Format("-> Start download: result: {0}", res));
            this.StartDownloadUpdatables(key);
          }
        }
      }
      Logger.Debug(string.Format("-> Start download: complete({0})", key));
    }

    /// <summary>
    /// Returns null when no client is registered for the key. Otherwise it returns the client's
    /// result for the upload request. The three callbacks are bound to clientKey, so only
    /// IUploadListener objects with the same Client receive them.
    /// </summary>
    internal IResult<int> StartUpload(ClientKey clientKey, string filePath, IEnumerable<ClientTypes.EmailAddress> addresses, RestrictionsEnum restrictions)
    {
      IResult<int> resulted = null;

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(clientKey, out pair))
      {
        resulted = pair.Value.StartUpload(
          filePath,
          addresses,
          restrictions,
          (id, res) => this.RdClient_UploadLinkObtained(clientKey, id, res),
          (id, process) => this.RdClient_UploadProcessing(clientKey, id, process),
          (id, res) => this.RdClient_UploadComplete(clientKey, id, res)
        );
        Logger.Debug(string.Format("-> Started Upload(filePath:'{0}', addresses:{1}) > {2}", filePath, addresses.AsString(), resulted));
      }
      return resulted;
    }
    /// <summary>
    /// Same as the file-path overload but uploads an in-memory buffer. The log line shows the
    /// buffer length instead of its content.
    /// </summary>
    internal IResult<int> StartUpload(ClientKey clientKey, byte[] content, IEnumerable<ClientTypes.EmailAddress> addresses, RestrictionsEnum restrictions)
    {
      IResult<int> resulted = null;

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(clientKey, out pair))
      {
        resulted = pair.Value.StartUpload(
          content,
          addresses,
          restrictions,
          (id, res) => this.RdClient_UploadLinkObtained(clientKey, id, res),
          (id, process) => this.RdClient_UploadProcessing(clientKey, id, process),
          (id, res) => this.RdClient_UploadComplete(clientKey, id, res)
        );
        Logger.Debug(string.Format("-> Started Upload(content[{0}], addresses:{1}) > {2}", content.LongLength, addresses.AsString(), resulted));
      }
      return resulted;
    }

    /// <summary>
    /// Returns null when the resource's client is unknown. Otherwise the client delivers the result
    /// through the given handler.
    /// </summary>
    internal IResult GetResourceStatus(ResourceKey resourceKey, OperationResultHandler<ResourceStatusInfo> getResourceStatusResult)
    {
      IResult resulted = null;

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(resourceKey.Client, out pair))
      {
        resulted = pair.Value.GetResourceStatus(resourceKey.Link, getResourceStatusResult);
        Logger.Debug(string.Format("-> Start GetResourceState({0}) > {1}", resourceKey.Link, resulted));
      }
      return resulted;
    }
    /// <summary>
    /// Fire-and-forget: the client's result is only logged, and an unknown client is ignored
    /// without any trace.
    /// </summary>
    internal void StartSetRead(ResourceKey resourceKey)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(resourceKey.Client, out pair))
      {
        var setRead = pair.Value.SetRead(resourceKey.Link);
        Logger.Debug(string.Format("-> Started SetRead({0}) > {1}", resourceKey, setRead));
      }
    }
    /// <summary>
    /// The completion handler goes straight to the client. Nothing is called back when the client
    /// is unknown.
    /// </summary>
    internal void StartRecall(ResourceKey resourceKey, OperationResultHandler recallComplete)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(resourceKey.Client, out pair))
      {
        var recallResult = pair.Value.StartRecall(resourceKey.Link, recallComplete);
        Logger.Debug(string.Format("-> Started Recall({0}) > {1}", resourceKey, recallResult));
      }
    }
    /// <summary>
    /// Same as StartRecall, but passes a point in time to the client, which schedules the recall.
    /// </summary>
    internal void StartRecall(ResourceKey resourceKey, DateTime recallDelayed, OperationResultHandler recallComplete)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(resourceKey.Client, out pair))
      {
        var recallResult = pair.Value.StartRecall(resourceKey.Link, recallDelayed, recallComplete);
        Logger.Debug(string.Format("-> Started Recall({0}, delay:{1}) > {2}", resourceKey, recallDelayed, recallResult));
      }
    }

    /// <summary>
    /// The result is delivered to every IDeliveryInfosListener together with the link, and each
    /// listener decides whether the link is its own.
    /// </summary>
    internal void StartDeliveryInfosGet(ResourceKey resourceKey)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(resourceKey.Client, out pair))
      {
        var infosResult = pair.Value.StartResourceInfoGet(resourceKey.Link,
          res => this.RdClient_DeliveryInfosResult(resourceKey.Link, res));
        Logger.Debug(string.Format("-> Started ResourceInfoGet({0}) > {1}", resourceKey, infosResult));
      }
    }

    /// <summary>
    /// Passes the product name to FilesHelper before log targets are configured again.
    /// </summary>
    private void LoadSettings()
    {
      FilesHelper.ProductName = ProductName;
      Utils.ClientFactory.ReconfigLogTargets();
    }
    /// <summary>
    /// Does nothing while closing. Otherwise it saves the manager's settings and writes the account
    /// info of every current client into RegisteredAccountsXmlSerialized, the same setting
    /// ParseClients reads when Clients is first built. Reading ClientsManager throws if the manager
    /// is in an error state.
    /// </summary>
    private void SaveSettings()
    {
      if (isClosing)
        return;

      using (Logger.EnterFunction("SaveSettings"))
      {
        var manager = ClientsManager;
        manager.SaveSettings();

        var accounts = Clients.Values.Select(v => v.Key).ToList();
        Settings.Default.RegisteredAccountsXmlSerialized = AccountInfoHelper.XmlSerialize(accounts);
        Settings.Default.Save();
      }
    }
    /// <summary>
    /// Hands the password to the stored pair for this account's key. Unknown accounts are ignored.
    /// </summary>
    internal void CheckSavingPassword(IAccountInfo info, string password)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (this.Clients.TryGetValue(info.GetKey(), out pair))
      {
        pair.SetPassword(password);
      }
    }

    /// <summary>
    /// A value of zero or less turns the idle lock off and stops a timer that is already running.
    /// For example, 15 minutes gives 900 seconds.
    /// </summary>
    private void EnableIdleWaiting()
    {
      var minutes = Settings.Default.IdleDurationForLockInMinutes;
      if (minutes > 0)
      {
        // The setting is a decimal and the cast truncates: 1.5 minutes gives 90 seconds, and 1.01
        // minutes gives 60.6, passed as 60.
        var periodSeconds = minutes * 60;
        StartIdleWaiting((int)periodSeconds);
      }
      else
      {
        StopIdleWaiting();
      }
    }
    /// <summary>
    /// Calls StopIdleWaiting first, so at most one timer exists and the expiry handler is
    /// subscribed only once.
    /// </summary>
    private void StartIdleWaiting(int periodSeconds)
    {
      StopIdleWaiting();

      idleTimer = new IdleTimer();
      idleTimer.TimoutExpired += idleTimer_TimoutExpired;
      idleTimer.StartIdleWaiting(new TimeSpan(0, 0, periodSeconds));
      Logger.Info(string.Format("IdleTimer.Start({0})", periodSeconds));
    }
    /// <summary>
    /// Unsubscribes before disposing and then clears the field. The null field is the signal
    /// StateChangedUpdatables uses to start a timer again.
    /// </summary>
    private void StopIdleWaiting()
    {
      if (idleTimer != null)
      {
        idleTimer.TimoutExpired -= idleTimer_TimoutExpired;
        idleTimer.Dispose();
        idleTimer = null;
        Logger.Info("IdleTimer.Stop()");
      }
    }
    /// <summary>
    /// When the idle period runs out, every active client is logged out through
    /// AccountsDropEntered.
    /// </summary>
    private void idleTimer_TimoutExpired(object sender, EventArgs e)
    {
      this.AccountsDropEntered();
    }

    /// <summary>
    /// Shared error handler for both registry watchers. It only logs.
    /// </summary>
    private void RegistryMonitor_Error(object sender, ErrorEventArgs e)
    {
      Logger.Error(e.GetException());
    }
    private void ThemeWatcher_Changed(object sender, EventArgs e)
    {
      // Only an atomic increment happens here. The timer tick reads and resets the counter with
      // Interlocked.Exchange, so several theme changes between ticks lead to one refresh.
      Interlocked.Increment(ref isThemeChanged);
    }
    private void OutlookAccountsWatcher_Changed(object sender, EventArgs e)
    {
      // Uses the same lock as the OutlookAccounts getter, so a load in progress cannot be
      // overwritten with stale data after the reset.
      lock (lockOutlookAccounts)
      {
        outlookAccounts = null;
      }
    }

    private void Explorers_NewExplorer(Explorer explorer)
    {
      using (Logger.EnterFunction("NewExplorer"))
      {
        // A wrapper is built for each new explorer, and this handler keeps no reference to it.
        new ExplorerWrapper(explorer);
      }
    }
    private void Application_ItemLoadHandler(object item)
    {
      using (Logger.EnterFunction("ItemLoadHandler"))
      {
        try
        {
          // Non-mail items are skipped. Exceptions are logged so one bad item cannot break
          // Outlook's item-load event.
          var mailItem = item as MailItem;
          if (mailItem != null)
          {
            new MailItemWrapper(mailItem);
          }
        }
        catch (Exception ex)
        {
          Logger.Error(ex);
        }
      }
    }
    /// <summary>
    /// Only unsent, non-secure mail gets a compose controller. An existing controller is reused
    /// when it has no window yet and replaced when it belongs to a different inspector. One already
    /// bound to this inspector is left as it is.
    /// </summary>
    private void Inspectors_NewInspector(Inspector inspector)
    {
      using (Logger.EnterFunction("NewInspector"))
      {
        using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_NewInspector"))
        {
          var mailItem = inspector.CurrentItem as MailItem;
          if (mailItem != null && !mailItem.Sent && !mailItem.CheckSecure())
          {
            EmailComposeController controller = EmailComposeController.Find(mailItem);
            if (controller == null || (controller.Window != null && !controller.Window.Equals(inspector)))
            {
              controller = EmailComposeController.Create(mailItem);
              controller.Init(inspector, null);
            }
            else if(controller != null && controller.Window == null)
            {
              controller.Init(inspector, null);
            }
          }
        }
      }
    }

    internal void ShowSettingsPane()
    {
      Logger.Info("Show pane: Settings");
      var idleDurationForLockChanged = Settings.Default.IdleDurationForLockInMinutes;
      var defaultSecurityModeChanged = Settings.Default.DefaultSecurityMode;
      var autodownloadChanged = Settings.Default.LimitMb_Autodownload;
      var localization = Settings.Default.Localization;
      // The tuple order (instant content, idle minutes, security mode, autodownload limit,
      // localization) must match the pane's generic type argument below.
      var settings = Tuple.Create(
        GetShowContentInstantly,
        idleDurationForLockChanged,
        defaultSecurityModeChanged,
        autodownloadChanged,
        localization);

      var pane = PaneManager.ShowPane<SpSettings, Tuple<bool, decimal, Utils.SecureModeEnum, decimal, string>>(settings, null);
      // The pane reports each changed setting through its own event, and each handler below saves
      // that setting at once.
      pane.ShowContentInstantlyChanged += Setting_ShowContentInstantlyChanged;
      pane.AutodownloadChanged += Setting_AutodownloadChanged;
      pane.DefaultSecurityModeChanged += SettingsPane_DefaultSecurityModeChanged;
      pane.IdleDurationForLockChanged += SettingsPane_IdleDurationForLockChanged;
      pane.LocalizationChanged += SettingsPane_LocalizationChanged;
    }

    private void SettingsPane_LocalizationChanged(object sender, EventArgs<CultureInfo> e)
    {
      Logger.Info(string.Format("Setting: LocalizationChanged({0})", e.Value));

      // An empty culture name is saved as it is and treated as "follow Outlook". The invariant
      // culture has an empty Name, so choosing it selects DefaultCulture.
      var name = e.Value.Name;
      Settings.Default.Localization = name;
      Settings.Default.Save();

      var isDefault = string.IsNullOrEmpty(name);
      var newCulture = isDefault ? null : e.Value;

      Logger.Info(string.Format("ReloadLocalization({0}){1}", newCulture, (isDefault ? " (default)" : "")));
      this.ChangeLocalization(newCulture);
    }
    private void SettingsPane_IdleDurationForLockChanged(object sender, EventArgs<decimal> e)
    {
      Logger.Info(string.Format("Settings: IdleDurationForLockInMinutes={0}", e.Value));
      Settings.Default.IdleDurationForLockInMinutes = e.Value;
      Settings.Default.Save();
      // Restarts the idle timer with the new duration. A value of zero stops a timer that is
      // already running.
      this.EnableIdleWaiting();
    }
    /// <summary>
    /// The change is stored and saved immediately. No running object is told about it here.
    /// </summary>
    private void SettingsPane_DefaultSecurityModeChanged(object sender, EventArgs<Utils.SecureModeEnum> e)
    {
      Logger.Info(string.Format("Settings: DefaultSecurityMode={0}", e.Value));
      Settings.Default.DefaultSecurityMode = e.Value;
      Settings.Default.Save();
    }
    /// <summary>
    /// Takes effect at the next GetMailSecureState call, because GetShowContentInstantly reads the
    /// setting fresh each time.
    /// </summary>
    private void Setting_ShowContentInstantlyChanged(object sender, EventArgs<bool> e)
    {
      Logger.Info(string.Format("Settings: ShowContentInstantly={0}", e.Value));
      Settings.Default.ShowContentInstantly = e.Value;
      Settings.Default.Save();
    }
    /// <summary>
    /// Stored and saved immediately, as a decimal value in megabytes.
    /// </summary>
    private void Setting_AutodownloadChanged(object sender, EventArgs<decimal> e)
    {
      Logger.Info(string.Format("Settings: Autodownload={0}", e.Value));
      Settings.Default.LimitMb_Autodownload = e.Value;
      Settings.Default.Save();
    }
    /// <summary>
    /// Process.Start with a URL string opens it through the shell's default handler.
    /// </summary>
    private void OpenFeedbackPage()
    {
        var url = Resources.Web_Feedback;
        Process.Start(url);
        Logger.Debug("Open_Feedback('" + url + "')");
    }
    private void OpenSupportPage()
    {
      var url = Resources.Web_Support;
      Process.Start(url);
      Logger.Debug("Open_Support('" + url + "')");
    }
    private void OpenHelpPage()
    {
      var url = Resources.Web_Help;
      Process.Start(url);
      Logger.Debug("Open_Help('" + url + "')");
    }

    /// <summary>
    /// Runs deferred from the ribbon click. With no active compose controller the click has no
    /// effect.
    /// </summary>
    private void ComposingSecureBarClick(bool pressed)
    {
      var composeController = this.GetActiveComposeController();
      if (composeController != null)
      {
        composeController.SecureBarClick(pressed);
      }
    }
    /// <summary>
    /// Runs deferred from the ribbon click and applies the pressed state to the active view's
    /// details area.
    /// </summary>
    private void ViewDetailsBarClick(bool pressed)
    {
      var viewController = this.GetActiveViewController();
      if (viewController != null)
      {
        viewController.SetDetailsVisibled(pressed);
      }
    }

    /// <summary>
    /// Applies a culture everywhere, in this order: thread cultures, settings strings, task panes,
    /// ILocalizable updatables, explorer and inspector ribbons, then the add-in ribbon. A null
    /// culture means DefaultCulture for the thread, and null is passed on to every other receiver.
    /// </summary>
    private void ChangeLocalization(CultureInfo newCulture)
    {
      using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_ChangeLocalization"))
      {
        // Only the calling thread's cultures change. Other threads keep their own cultures.
        Thread.CurrentThread.CurrentCulture = newCulture ?? this.DefaultCulture;
        Thread.CurrentThread.CurrentUICulture = newCulture ?? this.DefaultCulture;
        SettingsManager.InitSettings(Properties.Settings.Default, Properties.Resources.ResourceManager, newCulture);

        if (this.CustomTaskPanes != null)
        {
          // локализация панелек
          foreach (var pane in this.CustomTaskPanes.ToList())
          {
            pane.Control.ChangeCulture(newCulture);
          }
        }

        // иерархия ILocalizable объектов
        this.ApplyOnlyForTypes<Helpers.ILocalizable>(loc => loc.ChangeCulture(newCulture));

        if (this.Application != null)
        {
          // локализация окон и Ribbon-компонент на них
          foreach (Microsoft.Office.Interop.Outlook.Explorer explorer in explorers)
          {
            explorer.ChangeRibbonCulture(newCulture);
          }
          foreach (Microsoft.Office.Interop.Outlook.Inspector inspector in this.Application.Inspectors)
          {
            inspector.ChangeRibbonCulture(newCulture);
          }
        }

        // локализация Ribbon
        if (ribbon != null)
        {
          new UI.Ribbon[] { ribbon }.ChangeCulture(newCulture);
        }
      }
    }

    /// <summary>
    /// Matches on the account address alone, ignoring company, and returns the first matching
    /// entry. isConnected true requires Connected state and ignores isRegistered when matching. A
    /// placeholder is returned only when both flags are false. For example, (x, true, false) with
    /// only a disconnected client for x returns null.
    /// </summary>
    internal IAccountInfo GetAccount(EmailAddress accountName, bool isConnected = false, bool isRegistered = false)
    {
      foreach (var credentional in Clients.Values.Where(c=> c.Key.Account == accountName))
      {
        if (!isConnected)
        {
          if (isRegistered && credentional.Value.RegisterState != RegistrationStatusEnum.Registered)
            continue;

          return credentional.Key;
        }

        if (credentional.Value.State == ClientStateEnum.Connected)
        {
          return credentional.Key;
        }
      }

      // Either flag turns "not found" into null instead of a placeholder.
      if (isConnected  || isRegistered)
        return null;


      return new AccountInfoHelper()
                {
                  Account = (string)accountName,
                  ClientState = ClientStateEnum.NotInit,
                  RegisterState = RegistrationStatusEnum.NotRegistered
                };
    }
    /// <summary>
    /// An exact lookup by the company and address key. An empty address returns null before the
    /// company is checked for null. When isRegistered is false, the fallback is always a
    /// placeholder: connected:true with a stored but disconnected client returns a new placeholder,
    /// not null.
    /// </summary>
    internal IAccountInfo GetAccount(string companyName, EmailAddress accountName, bool connected = false, bool isRegistered = false)
    {
      if (accountName == EmailAddress.Empty) return null;
      if (companyName == null) throw new ArgumentNullException("companyName", "companyName can not be null");

      var key = new ClientKey(companyName, accountName);

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(key, out pair))
      {
        if (!connected)
        {
          if (!isRegistered || pair.Value.RegisterState == RegistrationStatusEnum.Registered)
            return pair.Key;
        }
        else if (pair.Value.State == ClientStateEnum.Connected)
        {
          return pair.Key;
        }
      }

      if (!isRegistered)
        return new AccountInfoHelper()
        {
          Account = (string)accountName,
          Company = companyName,
        };
      else
        return null;
    }
    /// <summary>
    /// Returns null when the mail has no company value. Otherwise the account address is resolved
    /// against the cached Outlook accounts before the keyed lookup.
    /// </summary>
    internal IAccountInfo GetAccount(Microsoft.Office.Interop.Outlook.MailItem mailItem, bool connected = false, bool registered = false)
    {
      if (mailItem == null) return null;
      var companyName = mailItem.GetPridetiaCompany();
      if (string.IsNullOrEmpty(companyName)) return null;
      var accountName = mailItem.GetAccountAddress(this.OutlookAccounts);
      return GetAccount(companyName, accountName, connected, registered);
    }

    internal void ShowAccountsPane()
    {
      Logger.Info("Show pane: Accounts");
      // The accounts pane gets a snapshot list of account infos taken when it opens. Later
      // additions reach it through AddAccountBox and RemoveAccountBox.
      var info = Clients.Values.Select(v => v.Key).ToList();

      // Runs when the pane is initialized. It fills the pane and then subscribes the add,
      // register, details, connect and disconnect handlers.
      Action<IInitablePane> action = initable =>
      {
        ((IInitablePane<IEnumerable<IAccountInfo>>)initable).Init(info);

        var pane = (SpAccounts)initable;
        pane.AddAccountClick += this.AccountsPane_AddAccount;
        pane.Registration += this.AccountDetailsPane_Registration;
        pane.ShowDetails += this.AccountsPane_ShowDetails;
        pane.Disconnect += this.AccountDetailsPane_Disconnect;
        pane.Connect += this.AccountDetailsPane_Connect;
      };
      PaneManager.ShowPane<SpAccounts>(action);
    }
    /// <summary>
    /// A null info makes RegisterAndAddAccount start a new registration instead of reusing an
    /// existing one.
    /// </summary>
    private void AccountsPane_AddAccount(object sender, EventArgs e)
    {
      IAccountInfo info = null;
      this.RegisterAndAddAccount(ref info);
    }
    /// <summary>
    /// A null info starts a new registration; otherwise the existing client for that key is
    /// released before the dialog opens, and cancelling attaches a new client for that account.
    /// On success, an existing AccountInfoHelper is updated in place so panes that hold it
    /// keep their reference.
    /// </summary>
    internal bool RegisterAndAddAccount(ref IAccountInfo info)
    {
      try
      {
        KeyValuePair<IAccountInfo, IRdClient> pair;
        using (IRegistration handler = new RegistrationHelper())
        {
          handler.SetAvailableAccounts(this.OutlookAccounts);
          if (info != null)
          {
            if (Clients.TryGetValue(info.GetKey(), out pair))
            {
              // The client is released and disposed, but its dictionary entry stays in place.
              // RestoreClient depends on that entry to rebuild a client if the dialog is
              // cancelled.
              this.ReleaseClient(pair.Value);
            }
            ((IInitablePane<IAccountInfo>)handler).Init(info);
          }

          using (var registrationForm = new RegistrationForm(handler))
          {
            ((IScalable)registrationForm).ScaleFactor = (ScalingFactor.X + ScalingFactor.Y) / 2;
            if (registrationForm.ShowDialog() != DialogResult.OK)
            {
              Logger.Info("RegisterAndAddAccount(..) => Cancelled");
              // The default pair has a null Value, which the check below treats as cancellation.
              pair = default(KeyValuePair<IAccountInfo, IRdClient>);
            }
            else
            {
              // получим подготовленного клиента
              pair = handler.WithdrawClientValue();
            }
          }
        }
        if (pair.Value == null)
        {
          this.RestoreClient(info);
          return false;
        }
        this.AddAccount(pair);

        // по завершению (успешной регистрации) открываем аккаунт с прежним фокусом
        var infoHelper = info as AccountInfoHelper;
        if (infoHelper != null)
        {
          // Reinit copies the new state into the existing object instead of replacing the caller's
          // reference.
          infoHelper.Reinit(pair.Key);
        }
        else
        {
          info = pair.Key;
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
        return false;
      }
    }
    /// <summary>
    /// Creates a new client for an account whose entry is still in Clients. Removing the entry
    /// before AttachClient makes it take the Add branch, so the already disposed client is not
    /// released a second time.
    /// </summary>
    private void RestoreClient(IAccountInfo info)
    {
      if (info == null) return;
      var key = info.GetKey();
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(key, out pair))
      {
        var res = ClientsManager.CreateClient(key);
        if (!res.IsError())
        {
          Clients.Remove(key);
          this.AttachClient(Clients, key, new KeyValuePair<IAccountInfo, IRdClient>(pair.Key, res.Value));
        }
      }
    }
    internal bool RegisterAndAddAccount(ClientKey key, out IAccountInfo info)
    {
      info = null;

      try
      {
        KeyValuePair<IAccountInfo, IRdClient> pair;
        using (IRegistration handler = new RegistrationHelper())
        {
          handler.SetAvailableAccounts(this.OutlookAccounts);
          // An empty key starts a new registration. Otherwise the existing client is released and
          // the dialog starts from that key.
          if (!key.IsEmpty)
          {
            if (Clients.TryGetValue(key, out pair))
            {
              this.ReleaseClient(pair.Value);
            }
            ((IInitablePane<ClientKey>)handler).Init(key);
          }

          using (var registrationForm = new RegistrationForm(handler))
          {
            ((IScalable)registrationForm).ScaleFactor = (ScalingFactor.X + ScalingFactor.Y) / 2;
            if (registrationForm.ShowDialog() != DialogResult.OK)
            {
              Logger.Info("RegisterAndAddAccount(..) => Cancelled");
              return false;
            }

            // получим подготовленного клиента
            pair = handler.WithdrawClientValue();
          }
        }
        this.AddAccount(pair);
        info = pair.Key;
        return true;
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
        return false;
      }
    }

    /// <summary>
    /// The dictionary key comes from the client's own Key, not from the info. AttachClient replaces
    /// and releases any client already stored under that key, so registering the same account twice
    /// keeps one entry.
    /// </summary>
    internal void AddAccount(KeyValuePair<IAccountInfo, IRdClient> value)
    {
      var key = value.Value.Key;
      var info = value.Key;
      this.AttachClient(Clients, key, value);

      var taskPane = PaneManager.SearchTaskPane<SpAccounts>();
      if (taskPane != null)
      {
        taskPane.AddAccountBox(info);
      }


      // Notifying listeners and saving settings come last, after the client is attached and the
      // pane updated, so the saved XML includes the new account.
      this.StateChangedUpdatables(info);
      this.SaveSettings();
    }

    private void AccountsPane_ShowDetails(object sender, EventArgs<IAccountInfo> e)
    {
      var info = e.Value;
      // The index of the sending pane is passed on so the details pane is chained after it.
      var sentIndex = ((IIndexedPane)sender).Index;
      EmailViewController.StartAsync(
        this.GetActiveViewController(),
        () => { this.ShowAccountDetailsPane(info, sentIndex); });
    }
    private void ShowAccountDetailsPane(IAccountInfo info, int sentIndex)
    {
      Logger.Info(string.Format("Show pane: Account details({0}, sentIndex={1})", info.AsString(), sentIndex));
      var pane = PaneManager.ShowNextPane<SpAccountDetails, IAccountInfo>(info, sentIndex);
      pane.Connect += this.AccountDetailsPane_Connect;
      pane.Registration += this.AccountDetailsPane_Registration;
      pane.ChangePassword += this.AccountDetailsPane_ChangePassword;
      pane.Disconnect += this.AccountDetailsPane_Disconnect;
      pane.Delete += this.AccountDetailsPane_Delete;
    }

    private void AccountDetailsPane_Registration(object sender, EventArgs<IAccountInfo> e)
    {
      // The sending pane is closed before the registration dialog opens.
      PaneManager.ClosePane((IBasePane)(IIndexedPane)sender);
      var info = e.Value;
      this.RegisterAndAddAccount(ref info);
    }
    private void AccountDetailsPane_Connect(object sender, EventArgs<IAccountInfo> e)
    {
      var info = e.Value;
      // The sender's index is kept so Connect can find or chain a connect pane after this specific
      // pane.
      var sentIndex = ((IIndexedPane)sender).Index;
      EmailViewController.StartAsync(
          this.GetActiveViewController(),
          () => { this.Connect(info, sentIndex); });
    }

    /// <summary>
    /// Idle-lock handler. The timer is stopped, and every client whose state lies strictly between
    /// NotInit and Disconnecting is logged out. ToList takes a snapshot, so the loop stays valid if
    /// a state change during logout removes dictionary entries.
    /// </summary>
    private void AccountsDropEntered()
    {
      this.StopIdleWaiting();

      this.Clients.Values
        .Where(c => c.Value.State > ClientStateEnum.NotInit && c.Value.State < ClientStateEnum.Disconnecting)
        .ToList()
        .ForEach(c => c.Value.Logout(null));
    }

    private void ConnectPane_Restore(object sender, EventArgs<IAccountInfo> e)
    {
      var info = e.Value;
      // The sending pane's index is kept so the restore pane opens chained after it.
      var sendIndex = ((IIndexedPane)sender).Index;
      EmailViewController.StartAsync(
          this.GetActiveViewController(),
          () => { this.ShowAccountRestorePane(info, sendIndex); });
    }
    private void ShowAccountRestorePane(IAccountInfo info, int sentIndex)
    {
      Logger.Info(string.Format("Show pane: Account Restore ({0}, sentIndex={1})", info.AsString(), sentIndex));
      var pane = PaneManager.ShowNextPane<SpAccountResetPassword, IAccountInfo>(info, sentIndex);
    }

    /// <summary>
    /// The change-password pane is chained after the details pane that raised the event.
    /// </summary>
    private void AccountDetailsPane_ChangePassword(object sender, EventArgs<IAccountInfo> e)
    {
      var taskPane = (SpAccountDetails)sender;
      PaneManager.ShowNextPane<SpAccountChangePassword, IAccountInfo>(e.Value, taskPane);
    }
    private void AccountDetailsPane_Disconnect(object sender, EventArgs<IAccountInfo> e)
    {
      this.Disconnect(e.Value);
    }
    private void AccountDetailsPane_Delete(object sender, EventArgs<IAccountInfo> e)
    {
      var taskPane = (SpAccountDetails)sender;
      this.RemoveAccount(e.Value, ((IIndexedPane)taskPane).Index);
    }
    /// <summary>
    /// Only an account that has a client is removed. The client is detached and its cached data
    /// deleted, settings are saved, the pane box and details pane are removed, and listeners get an
    /// account info rebuilt from the removed pair.
    /// </summary>
    internal void RemoveAccount(IAccountInfo info, int detailsIndex)
    {
      Logger.Info(string.Format("Remove Account({0}, {1})", info.AsString(), detailsIndex));
      var key = info.GetKey();
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(key, out pair))
      {
        this.DetachClient(key);
        ClientsManager.DeleteCache(key);

        this.SaveSettings();
        var taskPane = PaneManager.SearchTaskPane<SpAccounts>();
        if (taskPane != null)
        {
          taskPane.RemoveAccountBox(info);
        }

        PaneManager.ClosePane(detailsIndex);

        info = pair.GetAccountInfo();
        this.StateChangedUpdatables(info);
      }
    }

    /// <summary>
    /// Looks for a visible pane that compares equal to the account. It brings that pane forward and
    /// returns true, or returns false when there is none.
    /// </summary>
    internal bool SwitchToPane(IAccountInfo info)
    {
      var baseTaskPane = (IBasePane)PaneManager.SearchTaskPane<IComparable<IAccountInfo>>(
                                     c =>
                                     {
                                       var pane = c as IBasePane;
                                       return pane != null && pane.CustomTaskPane.Visible && c.CompareTo(info) == 0;
                                     });
      if (baseTaskPane == null) return false;

      PaneManager.SetVisible(baseTaskPane);
      return true;
    }
    /// <summary>
    /// Without sentIndex, any connect pane is reused. With it, only the connect pane chained after
    /// that index is reused. A reused pane has its child panes closed, is initialized again and
    /// shown.
    /// </summary>
    internal void Connect(IAccountInfo accountInfo, Nullable<int> sentIndex = null)
    {
      var pane = sentIndex == null ? // специально - панели с одинаковыми аккаунтами могут быть разные
        PaneManager.SearchTaskPane<SpAccountConnect>() :
        PaneManager.SearchTaskPane<SpAccountConnect>(p => ((IChainedPane)p).PrevIndex == sentIndex);

      if (pane == null)
      {
        pane = sentIndex == null ?
          PaneManager.ShowPane<SpAccountConnect, IAccountInfo>(accountInfo) :
          PaneManager.ShowNextPane<SpAccountConnect, IAccountInfo>(accountInfo, sentIndex.Value);

        // Restore is subscribed only when the pane is created, so reusing the pane never adds a
        // second handler.
        pane.Restore += ConnectPane_Restore;
      }
      else
      {
        PaneManager.CloseChilds(pane);
        ((IInitablePane<IAccountInfo>)pane).Init(accountInfo);
        PaneManager.SetVisible(pane);
      }
    }
    private void Disconnect(IAccountInfo info)
    {
      Logger.Info("Logout: Account(" + info.AsString() + ")");

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(info.GetKey(), out pair))
      {
        // Logout runs with a null callback. The resulting state change arrives through
        // RdClient_StateChanged.
        pair.Value.Logout(null);
      }
    }
    internal void StartUserSet(
        IAccountInfo info,
        string login,
        string phone,
        OperationResultHandler<UserSetResultEnum> operationResult)
    {
      Logger.Info("> StartUserSet(" + info.AsString() + ", user:" + login + ")");

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(info.GetKey(), out pair))
      {
        // The callback logs the result and then forwards it unchanged. No callback is made when
        // the account has no client.
        pair.Value.StartUserSet((ClientTypes.EmailAddress)login, phone, r1 =>
        {
          Logger.Info(string.Format("< EndUserSet({0})", r1));
          operationResult(r1);
        });
      }
    }
    internal void StartUserCheck(
        IAccountInfo info,
        string user,
        OperationResultHandler<UserCheckResultEnum> userCheckResult)
    {
      Logger.Info("> StartUserCheck(" + info.AsString() + ", user:" + user + ")");

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(info.GetKey(), out pair))
      {
        // Same forwarding pattern as StartUserSet, with the user string converted to an email
        // address first.
        pair.Value.StartUserCheck((ClientTypes.EmailAddress)user, r1 =>
        {
          Logger.Info(string.Format("< EndUserCheck({0})", r1));
          userCheckResult(r1);
        });
      }
    }
    /// <summary>
    /// Returns null, not an empty sequence, when the account has no client.
    /// </summary>
    internal IEnumerable<ICountryPhoneCode> GetSupportedCountries(IAccountInfo info)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(info.GetKey(), out pair))
      {
        return pair.Value.SupportedCountries;
      }
      return null;
    }


    internal void AddWrapper(IDisposable wrapper)
    {
      // The ItemWrappers list serves as its own lock, and every access to it in this class goes
      // through a lock on it.
      lock (ItemWrappers)
      {
        ItemWrappers.Add(wrapper);
      }
    }
    internal bool RemoveWrapper(IDisposable wrapper)
    {
      lock (ItemWrappers)
      {
        return ItemWrappers.Remove(wrapper);
      }
    }
    private List<T> GetWrappersList<T>() where T : IDisposable
    {
      List<T> result = null;
      lock (ItemWrappers)
      {
        // The typed copy is made under the lock, and callers work on the copy outside it. This
        // lets their actions call AddWrapper or RemoveWrapper without changing a list that is
        // being enumerated.
        result = ItemWrappers.OfType<T>().ToList();
      }
      return result;
    }
    private void ApplyForWrappers<T>(Action<T> action) where T : IDisposable
    {
      var wraps = this.GetWrappersList<T>();
      wraps.ForEach((T arg) => { action(arg); });
    }
    /// <summary>
    /// Without a condition it returns the first wrapper of type T. It returns null, or the default,
    /// when none match.
    /// </summary>
    internal T GetWrapper<T>(Func<T, bool> condition = null) where T : IDisposable
    {
      var wrappers = this.GetWrappersList<T>();
      if (condition != null)
      {
        return wrappers.FirstOrDefault(f => condition(f));
      }
      return wrappers.FirstOrDefault();
    }
    internal MailItemWrapper GetItemWrapper(Microsoft.Office.Interop.Outlook.MailItem mailItem)
    {
      return GetWrapper<MailItemWrapper>(w => w.CompareMailItem(mailItem));
    }

    internal void UpdateCurrentAccountInfo(EmailAddress accountName)
    {
      lock (lockCurrentAccountInfo)
      {
        // The both-false address lookup always returns an account, stored or placeholder, so
        // currentAccountInfo is non-null after this call.
        currentAccountInfo = this.GetAccount(accountName, isConnected: false, isRegistered: false);
      }
    }

    /// <summary>
    /// Returns false for a null or unsent mail, in which case link keeps its default value. For a
    /// sent mail the link is always read, and the result is true when the link's company string is
    /// not blank.
    /// </summary>
    internal bool CheckShowPridetiaPane(Microsoft.Office.Interop.Outlook.MailItem mailItem, out StealthLink link)
    {
      link = default(StealthLink);
      if (mailItem == null || mailItem.Sent == false)
      {
        return false;
      }
      link = mailItem.GetStealthLink(false);
      return !string.IsNullOrWhiteSpace(link.GetPridetiaCompany());
    }

    internal void ShowAboutPane()
    {
      Logger.Info("Show pane: About");
      // The about pane takes no initialization data.
      PaneManager.ShowPane<SpAbout>(null);
    }

    internal void ClosePane(IBasePane basePane, int delay = 10)
    {
      // The close is queued through the active view controller with the given delay instead of
      // closing inside the caller's event.
      EmailViewController.StartAsync(
          this.GetActiveViewController(),
          () => { Globals.ThisAddIn.PaneManager.ClosePane(basePane); },
          delay);
    }

    /// <summary>
    /// For each explorer, finds the first selected mail with a valid link and switches the explorer
    /// to the top-most folder above that mail. ApplyUntil stops at the first item for which the
    /// lambda returns true.
    /// </summary>
    private void LeaveActiveSecuredEmail()
    {
      using (Logger.EnterFunction("LeaveActiveSecuredEmail"))
      {
        // заходим в любой корректный почтовый ящик (т.к. в данный момент мы пытаемся покинуть зашифрованное письмо)
        this.Application.Explorers.ApplyForEach((Microsoft.Office.Interop.Outlook.Explorer explorer) =>
        {
          explorer.Selection.ApplyUntil((object item) =>
          {
            var mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
            if (mailItem != null)
            {
              var stealthLink = mailItem.GetStealthLink(false);
              if (stealthLink.IsValid)
              {
                ComObjectWrapper<Microsoft.Office.Interop.Outlook.MAPIFolder> parentFolder = null;
                try
                {
                  parentFolder = (mailItem.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder).WithComCleanup();
                  // Climbs the Parent chain until a parent is no longer a MAPIFolder. Each step
                  // disposes the previous wrapper, so only the final folder is still held at the
                  // end.
                  while (true)
                  {
                    var parent = parentFolder.Resource;
                    var newParent = (parent != null ? parent.Parent : null) as Microsoft.Office.Interop.Outlook.MAPIFolder;
                    if (newParent == null)
                      break;

                    parentFolder.Dispose();
                    parentFolder = newParent.WithComCleanup();
                  }
                  explorer.CurrentFolder = parentFolder.Resource;
                }
                finally
                {
                  if (parentFolder != null)
                  {
                    parentFolder.Dispose();
                  }
                }
                // Returning true ends the scan of this explorer's selection after the first secure
                // mail.
                return true;
              }
            }
            return false;
          });
        });
      }
    }

    /// <summary>
    /// Gets the active view controller directly from the underlying COM object
    /// </summary>
    private EmailViewController GetActiveViewController()
    {
      // Returns null when Outlook has no active window or when no view controller is bound to it.
      var activeWindows = this.Application.ActiveWindow();
      var viewController = activeWindows == null ? null : EmailViewController.SearchFirst(activeWindows);

      return viewController;
    }
    /// <summary>
    /// Gets the active controller directly from the underlying COM object
    /// </summary>
    private EmailComposeController GetActiveComposeController()
    {
      var activeWindows = this.Application.ActiveWindow();
      // Looks up the compose controller bound to the active window. It returns null in reading
      // views or when no window is active.
      var composeController = activeWindows == null ? null : EmailComposeController.SearchByWindow(activeWindows);
      return composeController;
    }
    /// <summary>
    /// Gets the active email directly from the underlying COM object
    /// </summary>
    private ComObjectWrapper<Microsoft.Office.Interop.Outlook.MailItem> GetActiveEmail()
    {
      // The caller owns the returned wrapper and must dispose it. Explorer selection comes first,
      // skipped when the current folder is the Outbox. Then the active inspector's item is used,
      // dropped when it sits in the Outbox. A COMException gives null.
      ComObjectWrapper<Microsoft.Office.Interop.Outlook.MailItem> resulted = null;
      try
      {
        using (var explorer = (this.Application.ActiveWindow() as Microsoft.Office.Interop.Outlook.Explorer)
                                                                                         .WithComCleanup())
        {
          using (var folder = explorer.Resource == null ? null : explorer.Resource.CurrentFolder.WithComCleanup())
          {
            using (var selection = explorer.Resource == null ? null : explorer.Resource.Selection.WithComCleanup())
            {
              if (folder == null || folder.Resource == null
                 || !folder.Resource.IsDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox))
              {
                // Outlook COM collections are 1-based, so Selection[1] is the first selected item.
                // A selected non-mail item casts to null.
                if (selection != null &&  selection.Resource != null && selection.Resource.Count > 0)
                {
                  resulted = (explorer.Resource.Selection[1] as Microsoft.Office.Interop.Outlook.MailItem)
                                                                                        .WithComCleanup();
                }
              }
            }
          }
        }

        // Reached when the active window is not an explorer or nothing usable was selected. The
        // active window is then checked again as an inspector.
        if (resulted == null || resulted.Resource == null)
        {
          using (var inspector = (this.Application.ActiveWindow() as Microsoft.Office.Interop.Outlook.Inspector)
                                                                                               .WithComCleanup())
          {
            if (inspector.Resource != null)
            {
              resulted = (inspector.Resource.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem)
                                                                                      .WithComCleanup();
              // если письмо в папке исходящие: исчезновение с экрана
              if (resulted != null && resulted.Resource != null &&
                resulted.Resource.IsLocatedIntoDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox))
              {
                resulted.Dispose();
                resulted = null;
              }
            }
          }
        }
      }
      catch (COMException)
      {
        // отсылаемое или получаемое письмо перестает быть активным - соответственно не существует инспектора для письма
        // некоторый объект уже ушел из памяти (обращение RPC to released callee)
        if (resulted != null)
        {
          resulted.Dispose();
          resulted = null;
        }
      }
      return resulted;
    }

    /// <summary>
    /// Builds a client for each account in the serialized XML. Accounts whose client creation
    /// fails, by error result or by exception, are left out without notice. Clients are attached to
    /// the local dictionary, which becomes the Clients field.
    /// </summary>
    private Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> ParseClients(string xmlSerializedClients)
    {
      var newClients = new Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>>();

      var accounts = AccountInfoHelper.XmlDeserialize(xmlSerializedClients);
      if (accounts != null && accounts.Any())
      {
        accounts.ForEach(info =>
        {
          try
          {
            var key = info.GetKey();
            var res = this.ClientsManager.CreateClient(key);
            if (!res.IsError())
            {
              var client = res.Value;
              this.AttachClient(newClients, key, new KeyValuePair<IAccountInfo, IRdClient>(info, client));
            }
          }
          catch (Exception)
          {
          }
        });
        // The deserialized list is cleared once its entries have been attached.
        accounts.Clear();
      }
      return newClients;
    }
    /// <summary>
    /// Detaches every client, then disposes the manager only if it was created successfully. The
    /// finally block empties Clients and clears the manager result, so a later ClientsManager read
    /// would try creation again unless the add-in is closing.
    /// </summary>
    private void ReleaseClients()
    {
      using (Logger.EnterFunction("ReleaseClients"))
      {
        try
        {
          // The keys are copied first because DetachClient removes entries from the dictionary.
          foreach (var key in Clients.Keys.ToList())
          {
            this.DetachClient(key);
          }

          if (managerResult != null && !managerResult.IsError())
          {
            ((IDisposable)ClientsManager).Dispose();
          }
        }
        finally
        {
          Clients.Clear();
          managerResult = null;
        }
      }
    }

    /// <summary>
    /// Runs the action on each updatable of type T that passes the filter. Both steps work on a
    /// ToList snapshot, so actions may dispose listeners or change UpdatableList without breaking
    /// the enumeration.
    /// </summary>
    private void ApplyOnlyForTypes<T>(Func<T, bool> reason, Action<T> action) where T : class
    {
      UpdatableList
        .OfType<T>()
        .Where(a => reason(a))
        .ToList()
        .ForEach((T arg) => { action(arg); });
    }
    /// <summary>
    /// The unfiltered version. Every updatable implementing T receives the action.
    /// </summary>
    private void ApplyOnlyForTypes<T>(Action<T> action) where T : class
    {
      UpdatableList
        .OfType<T>()
        .ToList()
        .ForEach((T arg) => { action(arg); });
    }

    /// <summary>
    /// A diagnostic summary of object counts and download manager state, logged together with an
    /// OutOfMemoryException in the timer tick.
    /// </summary>
    private string GetInfo()
    {
      var info = new StringBuilder();
      info.AppendLine(string.Format("Version: {0}", this.Version));
      info.AppendLine(string.Format("CustomTaskPanes[{0}]", this.CustomTaskPanes.Count));
      info.AppendLine(string.Format("Updatables[{0}]:", UpdatableList.Count));
      info.AppendLine(string.Format("Wrappers[{0}]:", ItemWrappers.Count));
      info.AppendLine(string.Format("Clients[{0}]:", Clients.Count));
      info.AppendLine(DownloadContentManager.GetInfo());
      return info.ToString();
    }

    /// <summary>
    /// Takes the target dictionary as a parameter, so ParseClients can fill a new map while the
    /// Clients property is still being built. An existing client under the same key is released
    /// before being replaced, and the new client's three events are subscribed under
    /// clientAttaching.
    /// </summary>
    private void AttachClient(
        Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> clients,
        ClientKey key,
        KeyValuePair<IAccountInfo, IRdClient> client)
    {
      lock (clientAttaching)
      {
        KeyValuePair<IAccountInfo, IRdClient> pair;
        if (clients.TryGetValue(key, out pair))
        {
          ReleaseClient(pair.Value);
          clients[key] = client;
        }
        else
        {
          clients.Add(key, client);
        }

        Logger.Info(string.Format("AttachClient({0})", key));
        client.Value.StateChanged += new EventHandler<EventArgs<ClientStateEnum>>(RdClient_StateChanged);
        client.Value.DeliveryUpdate += new EventHandler<EventArgs<StealthLink, DeliveryInfo>>(RdClient_DeliveryUpdate);
        client.Value.ResourceDestroy += new EventHandler<EventArgs<StealthLink>>(RdClient_ResourceDestroy);
      }
    }
    /// <summary>
    /// Removes the entry before releasing the client, then disposes the content managers and
    /// delivery controllers that belong to this client key. Unknown keys are ignored.
    /// </summary>
    private void DetachClient(ClientKey key)
    {
      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (Clients.TryGetValue(key, out pair))
      {
        Clients.Remove(key);
        ReleaseClient(pair.Value);

        // выгрузим контенты
        this.ApplyOnlyForTypes<IContentManager>(m => m.ResourceKey.Client == key, m => m.Dispose());
        // Delivery controllers are matched through their listener interface's ClientKey and
        // disposed through IDisposable.
        this.ApplyOnlyForTypes<IDeliveryInfoController>(di => ((IDeliveryInfosListener)di).ClientKey == key, di => ((IDisposable)di).Dispose());
      }
    }

    /// <summary>
    /// Unsubscribes the three events attached in AttachClient and disposes the client. Removing the
    /// dictionary entry is left to the caller.
    /// </summary>
    private void ReleaseClient(IRdClient client)
    {
      Logger.Info(string.Format("ReleaseClient({0})", client.Key));
      client.StateChanged -= new EventHandler<EventArgs<ClientStateEnum>>(RdClient_StateChanged);
      client.DeliveryUpdate -= new EventHandler<EventArgs<StealthLink, DeliveryInfo>>(RdClient_DeliveryUpdate);
      client.ResourceDestroy -= new EventHandler<EventArgs<StealthLink>>(RdClient_ResourceDestroy);
      ((IDisposable)client).Dispose();
    }

    /// <summary>
    /// Events from clients no longer in Clients are ignored. An unregistered client reaching
    /// NotInit is detached. A registered client reaching Connected is added to the accounts pane.
    /// Listeners are notified unless the add-in is locked.
    /// </summary>
    private void RdClient_StateChanged(object sender, EventArgs<ClientStateEnum> e)
    {
      IResult state = null;
      var evtArgs = e as EventArgs<ClientStateEnum, IResult>;   // FirstValue - state, SecondValue - cause
      if (evtArgs != null) state = evtArgs.SecondValue;

      var client = (IRdClient)sender;
      var key = client.Key;

      var state2 = e.Value;
      Logger.Info(string.Format("Client({0}).State_Changed({1}{2})", key, state2, (state == null ? "" : ", casue:" + state.GetMessage())));

      KeyValuePair<IAccountInfo, IRdClient> pair;
      if (!Clients.TryGetValue(key, out pair))
        return;

      // Builds the account info for listeners from the stored pair, the new state and the optional
      // cause.
      var info = pair.GetAccountInfo(state2, state);

      // A client that reaches NotInit without being registered is released and its entry is
      // removed from Clients.
      if (state2 == ClientStateEnum.NotInit && client.RegisterState != RegistrationStatusEnum.Registered)
      {
        // регистрация не выполнялась - освобождаем этого клиента
        this.DetachClient(key);
      }
      else if (state2 == ClientStateEnum.Connected && client.RegisterState == RegistrationStatusEnum.Registered)
      {
        var taskPane = PaneManager.SearchTaskPane<SpAccounts>();
        if (taskPane != null)
        {
          // Adds the account box when the client connects. The accounts pane may have been opened
          // before this account existed.
          taskPane.AddAccountBox(info);
        }
      }

      // we are in shut down state - skip
      if (Globals.ThisAddIn.IsAddInLocked)
        return;

      this.StateChangedUpdatables(info);
    }
    /// <summary>
    /// Progress for one resource key goes to every IDownloadListener, logged only at trace level.
    /// </summary>
    private void RdClient_DownloadProcessing(ResourceKey key, IDownloadProcessing processing)
    {
      Logger.Trace(string.Format("Resource_DownloadProcessing({0}, processing:{1})", key, processing));
      this.ApplyOnlyForTypes<IDownloadListener>(u => u.Processing(key, processing));
    }
    private void RdClient_DownloadComplete(ResourceKey key, IResult<ICryptocontent> result)
    {
      // Builds the log suffix: ", casue:" plus the message on error, otherwise "content:" plus the
      // downloaded value.
      var resultStr = result.IsError() ? ", casue:" + result.GetMessage() : "content:" + result.Value;
      Logger.Info(string.Format("Resource_DownloadComplete({0}, {1})", key, resultStr));
      this.ApplyOnlyForTypes<IDownloadListener>(u => u.Complete(key, result));
    }

    private void RdClient_UploadLinkObtained(ClientKey client, int requestId, IResult<StealthLink> result)
    {
      // Only upload listeners for the same client key receive the link, so two accounts uploading
      // at once do not see each other's request ids.
      this.ApplyOnlyForTypes<IUploadListener>(l => l.Client == client, l => l.LinkObtained(requestId, result));
    }
    private void RdClient_UploadProcessing(ClientKey client, int requestId, IUploadProcessing processing)
    {
      this.ApplyOnlyForTypes<IUploadListener>(l => l.Client == client, l => l.Processing(requestId, processing));
    }
    private void RdClient_UploadComplete(ClientKey client, int requestId, IResult result)
    {
      this.ApplyOnlyForTypes<IUploadListener>(l => l.Client == client, l => l.Complete(requestId, result));
    }

    private void RdClient_DeliveryInfosResult(StealthLink link, IResult<DeliveryInfos> res)
    {
      this.ApplyOnlyForTypes<IDeliveryInfosListener>(u => u.GetDeliveryInfosResult(link, res));
    }
    /// <summary>
    /// A delivery update reaches only the delivery listeners registered for the sending client's
    /// key.
    /// </summary>
    private void RdClient_DeliveryUpdate(object sender, EventArgs<StealthLink, DeliveryInfo> e)
    {
      var key = ((IRdClient)sender).Key;
      this.ApplyOnlyForTypes<IDeliveryInfosListener>(u => u.ClientKey == key, u => u.DeliveryInfoUpdate(e.FirstValue, e.SecondValue));
    }

    private void RdClient_ResourceDestroy(object sender, EventArgs<StealthLink> e)
    {
      // cообщение о завершении времени жизни ключей шифрования
      var key = new ResourceKey(((IRdClient)sender).Key, e.Value);
      this.ApplyOnlyForTypes<IResourceDestroyListener>(u => u.Destroy(key));
    }

    /// <summary>
    /// Replaces any existing timer with one that ticks every 50 ms. All deferred work and client
    /// event dispatch run from its Tick handler.
    /// </summary>
    private void InitEventHandler()
    {
      this.ReleaseEventHandler();
      eventHandleTimer = new System.Windows.Forms.Timer();
      eventHandleTimer.Interval = 50;
      eventHandleTimer.Tick += EventHandleTimer_Tick;
      eventHandleTimer.Start();
    }
    /// <summary>
    /// Disposing the timer stops its ticks. Unhooking the handler and clearing the field also let
    /// ClientsManager's error path see that no timer is left.
    /// </summary>
    private void ReleaseEventHandler()
    {
      if (eventHandleTimer == null)
        return;

      eventHandleTimer.Dispose();
      eventHandleTimer.Tick -= EventHandleTimer_Tick;
      eventHandleTimer = null;
    }
    /// <summary>
    /// The timer is stopped while a tick runs and started again in finally, so ticks never overlap.
    /// Pending initialization or a theme change each take a whole tick and return early. Only a
    /// tick with neither pending runs compose handling and client dispatch.
    /// </summary>
    private void EventHandleTimer_Tick(object sender, EventArgs e)
    {
      System.Windows.Forms.Timer timer = sender as System.Windows.Forms.Timer;
      if (timer != null) timer.Stop();
      try
      {
        // Exchange reads and resets the flag in one atomic step, so initialization runs once even
        // if the flag was raised several times.
        if (Interlocked.Exchange(ref initialization, 0) != 0)
        {
          this.Initialization();
          return;
        }

        if (Interlocked.Exchange(ref isThemeChanged, 0) != 0)
        {
          // сброс кешированных ресурсов (внутренние картинки)
          Settings.Default.UpdateThemeBackgrounds();
          return;
        }

        this.ApplyForWrappers<EmailComposeController>(w => w.HandleEvents());
        // Reading ClientsManager here throws while the manager is in an error state. That throw is
        // what counts down ClientsManagerErrorCounter until the timer is released.
        this.ClientsManager.DispatchClientsEvents();
      }
      catch (OutOfMemoryException memory)
      {
        // An OutOfMemoryException is logged with GetInfo's object counts to help find what is
        // growing. All other exceptions are logged as they are.
        Logger.Error(memory, "OutOfMemoryException" + Environment.NewLine + this.GetInfo() + Environment.NewLine);
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }
      finally
      {
        if (timer != null) timer.Start();
      }
    }
  }
}
