using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Outlook2016AddIn;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using OutlookHost;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// Jobs 12-16 through the explorer's ribbon and ThisAddIn's panes in the host: the settings, About and the support
	/// links, the secure-mail filter, the idle lock, and a new Office theme or profile account in the registry.
	/// </summary>
	[Collection("AddIn")]
	public class SettingsAndLockTests
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private const string ThemeKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\16.0\Common";
		private const string ProfileKey = @"SOFTWARE\Microsoft\Office\16.0\Outlook\Profiles\Outlook\9375CFF0413111d3B88A00104B2A6676";
		private const string Dave = "dave@example.org";
		private readonly AddInFixture fixture;

		public SettingsAndLockTests(AddInFixture fixture) => this.fixture = fixture;

		/// <summary>A change on SpSettings is saved, still there when the settings are read again, and used by the next compose.</summary>
		[Fact]
		public void ASettingChangedOnThePaneIsPersistedAndUsed()
		{
			var pane = Pane<SpSettings>("btnSettings");
			var folder = Directory.CreateDirectory(Path.Combine(fixture.Root, "temp")).FullName;
			try
			{
				((RadioButton)Field(pane, "rbtUnprotected")).Checked = true;
				Raise(pane, "TempPathChanged", folder);
				typeof(SettingsManager).GetMethod("Reload", Members).Invoke(null, new object[] { SettingsManager.CurrentOfficeTheme });
				Assert.Equal(SecureModeEnum.Unprotected, SettingsManager.DefaultSecurityMode);
				Assert.Equal(folder, SettingsManager.TempPath);

				var mail = App.CreateMail(App.HostSession.FindAccount(AddInFixture.Alice));
				mail.Display();
				Assert.True(fixture.Pump(() => App.TaskPanes.Any(p => p.Window == mail.Inspector && p.Control is ScComposingSecurityBar), 10));
				Assert.Equal(SecureModeEnum.Unprotected, ((ScComposingSecurityBar)App.TaskPanes.Single(p => p.Window == mail.Inspector && p.Control is ScComposingSecurityBar).Control).CryptoMode);
				var controllers = typeof(ThisAddIn).GetMethod("GetWrappersList", Members).MakeGenericMethod(typeof(EmailComposeController));
				var controller = ((IEnumerable<EmailComposeController>)controllers.Invoke(fixture.AddIn, null)).Single(c => Field(c, "mailItem") == mail);
				fixture.Pump(() => !(bool)Field(controller, "isBringToFrontRequested"), 5);
				mail.Close(OlInspectorClose.olDiscard);

				Raise(pane, "TempPathChanged", Path.Combine(folder, "missing"));
				Assert.Null(SettingsManager.TempPath);
			}
			finally
			{
				((RadioButton)Field(pane, "rbtSecure")).Checked = true;
			}
		}

		/// <summary>About shows the version and the links; a link, Support and Help hand their addresses to the system.</summary>
		[Fact]
		public void AboutShowsTheVersionAndSupportAndHelpOpenTheirAddresses()
		{
			var about = (RichTextBox)Field(Pane<SpAbout>("btnAbout"), "txtAbout");
			var text = about.Text;
			Assert.Contains("Version " + typeof(ThisAddIn).GetProperty("Version", Members).GetValue(null), text);
			Assert.Contains("https://example.com/outlook2016addin/support", text);

			// Mono's Process.Start refuses the address (the host reports that and goes on).
			Assert.ThrowsAny<System.Exception>(() => typeof(RichTextBox).GetMethod("OnLinkClicked", Members).Invoke(about, new object[] { new LinkClickedEventArgs("https://example.com/outlook2016addin/feedback") }));
			Button("btnSupport").Click();
			Button("btnHelp").Click();
			var log = string.Concat(Directory.GetFiles(Path.Combine(fixture.Root, "data", "Outlook2016AddIn", "log"), "20*.log").Select(f =>
			{
				using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					return reader.ReadToEnd();
			}));
			Assert.Contains("Open_Support('https://example.com/outlook2016addin/support')", log);
			Assert.Contains("Open_Help('https://example.com/outlook2016addin/help')", log);
			Assert.Contains("Open_Link('https://example.com/outlook2016addin/feedback')", log);
		}

		/// <summary>The filter toggles show only secured mail, and their pressed state follows the folder's view.</summary>
		[Fact]
		public void TheFilterShowsOnlySecuredMailAndItsTogglesFollowTheView()
		{
			var carol = App.HostSession.FindAccount(AddInFixture.Carol);
			SendToCarol("filter: plain", null);
			SendToCarol("filter: secured", "example/filter");
			var explorer = fixture.Session.Explorer;
			var before = explorer.CurrentFolder;
			explorer.CurrentFolder = carol.Inbox;
			try
			{
				Button("btnFilter").Click();
				Assert.True(fixture.Pump(() => Button("btnHomeFilter").Pressed, 5));
				Assert.Contains("filter: secured", Subjects(explorer));
				Assert.DoesNotContain("filter: plain", Subjects(explorer));

				explorer.CurrentFolder = carol.GetFolder(OlDefaultFolders.olFolderSentMail);
				Assert.True(fixture.Pump(() => !Button("btnFilter").Pressed, 5));
				explorer.CurrentFolder = carol.Inbox;
				Assert.True(fixture.Pump(() => Button("btnFilter").Pressed, 5));

				Button("btnHomeFilter").Click();
				Assert.True(fixture.Pump(() => !Button("btnFilter").Pressed, 5));
				Assert.Contains("filter: plain", Subjects(explorer));
			}
			finally
			{
				carol.Inbox.View.Filter = "";
				carol.Inbox.View.Apply();
				explorer.CurrentFolder = before;
			}
		}

		/// <summary>With no input for the idle duration the connected clients are logged out; the user connects again.</summary>
		[Fact]
		public void TheIdleLockLogsTheConnectedClientsOutUntilTheUserConnectsAgain()
		{
			fixture.Connected(AddInFixture.Alice);
			var connected = Clients().Values.Where(c => c.Value?.State == ClientStateEnum.Connected).Select(c => c.Key).ToList();
			var settings = Pane<SpSettings>("btnSettings");
			try
			{
				Raise(settings, "IdleDurationForLockChanged", 0.02m);
				Assert.True(fixture.Pump(() => connected.All(info => State(info) == ClientStateEnum.Disconnected), 20));
			}
			finally
			{
				Raise(settings, "IdleDurationForLockChanged", 30m);
				connected.ForEach(Reconnect);
			}
			Assert.All(connected, info => Assert.Equal(ClientStateEnum.Connected, State(info)));
		}

		/// <summary>An idle duration set to zero turns the idle lock off, also the one already counting down.</summary>
		[Fact]
		public void AZeroIdleDurationStopsTheRunningIdleLock()
		{
			fixture.Connected(AddInFixture.Alice);
			var connected = Clients().Values.Where(c => c.Value?.State == ClientStateEnum.Connected).Select(c => c.Key).ToList();
			var settings = Pane<SpSettings>("btnSettings");
			try
			{
				Raise(settings, "IdleDurationForLockChanged", 0.02m);
				Raise(settings, "IdleDurationForLockChanged", 0m);
				Assert.False(fixture.Pump(() => connected.Any(info => State(info) != ClientStateEnum.Connected), 4));
			}
			finally
			{
				Raise(settings, "IdleDurationForLockChanged", 30m);
				connected.Where(info => State(info) != ClientStateEnum.Connected).ToList().ForEach(Reconnect);
			}
		}

		/// <summary>A new Office theme in the registry re-themes the open panes (the settings keep all their rows).</summary>
		[Fact]
		public void ANewOfficeThemeReThemesTheOpenPanes()
		{
			var settings = Pane<SpSettings>("btnSettings");
			Watching("themeWatcher");
			var theme = Registry.GetValue(ThemeKey, "Theme", null);
			Assert.True(fixture.Pump(() => SettingsManager.CurrentOfficeTheme == RegistryHelper.ReadOfficeTheme("16"), 10));
			var black = SettingsManager.CurrentOfficeTheme != OfficeThemesEnum.Office16_Black;
			try
			{
				Registry.SetValue(ThemeKey, "Theme", black ? 4 : 0, RegistryValueKind.DWord);
				Assert.True(fixture.Pump(() => SettingsManager.CurrentOfficeTheme == (black ? OfficeThemesEnum.Office16_Black : OfficeThemesEnum.Office16_Colorful)
					&& settings.BackColor == SettingsManager.Clr_Theme_Background, 10));
				Assert.True(((Control)Field(settings, "tlpControlsPanel")).Height > ((Control)Field(settings, "chkCrashReportSendAuto")).Bottom);
			}
			finally
			{
				if (theme == null)
					Registry.CurrentUser.OpenSubKey(ThemeKey.Substring(ThemeKey.IndexOf('\\') + 1), true).DeleteValue("Theme");
				else
					Registry.SetValue(ThemeKey, "Theme", theme);
			}
			Assert.True(fixture.Pump(() => SettingsManager.CurrentOfficeTheme == RegistryHelper.ReadOfficeTheme("16"), 10));
		}

		/// <summary>An account added to the profile in the registry gets its box in the accounts pane, and loses it when removed.</summary>
		[Fact]
		public void AnAccountAddedToTheProfileIsPickedUpAndDroppedWhenRemoved()
		{
			var accounts = Pane<SpAccounts>("btnAccounts");
			Watching("outlookAccountsWatcher");
			var key = ProfileKey + @"\00000099";
			try
			{
				using (var account = Registry.CurrentUser.CreateSubKey(key))
					account.SetValue("Email", Encoding.Unicode.GetBytes(Dave + "\0"), RegistryValueKind.Binary);
				Assert.True(fixture.Pump(() => Boxes(accounts).Contains(Dave), 15));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(key, false);
			}
			Assert.True(fixture.Pump(() => !Boxes(accounts).Contains(Dave), 15));
		}

		private HostApplication App => fixture.Session.Application;

		private RibbonItem Button(string id) => App.Ribbons.Models[fixture.Session.Explorer].Find(id);

		/// <summary>The pane the ribbon button opens, once it is shown.</summary>
		private T Pane<T>(string button) where T : Control
		{
			Button(button).Click();
			Assert.True(fixture.Pump(() => App.TaskPanes.Any(p => p.Visible && p.Control is T), 10));
			return (T)(object)App.TaskPanes.Last(p => p.Visible && p.Control is T).Control;
		}

		/// <summary>Once the add-in's first timer tick (Initialization) has started the registry watcher.</summary>
		private void Watching(string watcher) => Assert.True(fixture.Pump(() => Field(fixture.AddIn, watcher) != null, 10));

		/// <summary>The pane's event, as its control raises it.</summary>
		private static void Raise<T>(Control pane, string name, T value) =>
			((Delegate)Field(pane, name)).DynamicInvoke(pane, value.Create());

		private void SendToCarol(string subject, string link)
		{
			var mail = App.CreateMail(App.HostSession.FindAccount(AddInFixture.Bob));
			mail.To = AddInFixture.Carol;
			mail.Subject = subject;
			if (link != null)
				mail.PropertyAccessor.SetProperty(HostMailItem.InternetHeadersPrefix + "X-Stealth-Link", link);
			mail.Send();
		}

		private static List<string> Subjects(HostExplorer explorer) => explorer.VisibleItems.Select(m => m.Subject).ToList();

		private IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> Clients() =>
			(IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>>)typeof(ThisAddIn).GetProperty("Clients", Members).GetValue(fixture.AddIn);

		/// <summary>The account's state as the add-in last took it from its client.</summary>
		private ClientStateEnum State(IAccountInfo info) => Clients()[info.GetKey()].Key.ClientState;

		/// <summary>ThisAddIn.Connect, as the account's box asks it, and the password given on SpAccountConnect.</summary>
		private void Reconnect(IAccountInfo info)
		{
			typeof(ThisAddIn).GetMethod("Connect", Members).Invoke(fixture.AddIn, new object[] { info, null });
			var pane = (SpAccountConnect)App.TaskPanes.Last(p => p.Control is SpAccountConnect).Control;
			((Control)Field(pane, "txtPassword")).Text = AddInFixture.Password;
			((Button)Field(pane, "btnConnect")).PerformClick();
			fixture.Pump(() => State(info) == ClientStateEnum.Connected, 20);
		}

		private static List<string> Boxes(SpAccounts pane) =>
			((Control)Field(pane, "flpAccounts")).Controls.OfType<ScAccountBox>().Select(b => (string)((IAccountInfo)Field(b, "accountInfo")).Account).ToList();

		private static object Field(object o, string name)
		{
			for (var type = o.GetType(); type != null; type = type.BaseType)
				if (type.GetField(name, Members) is FieldInfo field)
					return field.GetValue(o);
			throw new MissingFieldException(o.GetType().Name, name);
		}
	}
}
