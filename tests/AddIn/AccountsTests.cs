using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ClientTypes;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// The account jobs on carol, each from its button: the accounts pane and its boxes, the registration wizard, the
	/// details pane (disconnect, connect, delete), the connect pane, change and reset of the password.
	/// </summary>
	[Collection("AddIn")]
	public class AccountsTests
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private readonly AddInFixture fixture;

		/// <summary>Carol's password as the last test set it; what the wizard showed when it registered her.</summary>
		private static string password = "Carol2pass";
		private static readonly List<string> wizardTexts = new List<string>();

		public AccountsTests(AddInFixture fixture) => this.fixture = fixture;

		/// <summary>
		/// Jobs 2 and 3: the accounts pane refreshed from the service shows carol's box; its Register button opens the
		/// wizard, whose Next (enabled, inside the dialog) shows the texts of an empty and a wrong approve code and takes
		/// the texted one, then the text of a password pair that does not match, then the password; carol is connected,
		/// shown so and saved in the settings.
		/// </summary>
		[Fact]
		public void TheWizardFromTheAccountBoxRefusesAWrongCodeThenRegisters()
		{
			var info = Carol();

			Assert.Equal(new[] { "Enter the code.", "The code or the password is wrong.", "The passwords do not match." }, wizardTexts);
			Assert.Equal(RegistrationStatusEnum.On, info.RegisterState);
			Assert.Equal("Connected", Get<Control>(Box(Accounts()), "lblConnectState").Text);
			Assert.Equal("false", Saved().Element("IsDeleted").Value);
		}

		/// <summary>
		/// Disconnect on the details pane logs carol out; Connect opens the connect pane, which shows the wrong
		/// password's error and logs in with the right one.
		/// </summary>
		[Fact]
		public void DisconnectThenConnectRefusesAWrongPassword()
		{
			var info = Carol();
			var details = Details();
			Click(Get(details, "btnConnect"));
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Disconnected));

			var connect = Connect(Get(details, "btnConnect"));
			Enter(connect, "Wrong2pass");
			Assert.True(fixture.Pump(() => Get<Control>(connect, "lblErrorMessage").Text.Contains("wrong")));
			Assert.NotEqual(ClientStateEnum.Connected, info.ClientState);
			Enter(connect, password);
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Connected));
			Assert.True(fixture.Pump(() => Get<Control>(details, "lblState").Text == "Connected"));
		}

		/// <summary>
		/// A login that asked carol for a new password, then cancelled from outside the connect pane, leaves the pane open;
		/// on its next login a password retyped after a wrong one is checked and logs her in.
		/// </summary>
		[Fact]
		public void AfterANewPasswordWasAskedARetypedPasswordIsChecked()
		{
			var info = Carol();
			var details = Details();
			Click(Get(details, "btnConnect"));
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Disconnected));
			Service("state.xml", x => x.Descendants("account").Single(a => (string)a.Attribute("Login") == AddInFixture.Carol).SetAttributeValue("PasswordSet", 0));
			Service("directory.xml", x => x.Descendants("service").First().SetAttributeValue("passwordDays", 1));

			var connect = Connect(Get(details, "btnConnect"));
			Enter(connect, password);
			Assert.True(fixture.Pump(() => Get<Control>(connect, "txtNewPassword").Visible));
			Service("directory.xml", x => x.Descendants("service").First().SetAttributeValue("passwordDays", null));
			typeof(Outlook2016AddIn.ThisAddIn).GetMethod("TryLogout", Members).Invoke(fixture.AddIn, new object[] { info, false, null });
			Assert.True(fixture.Pump(() => Get<Control>(connect, "txtPassword").Enabled));

			Enter(connect, "Wrong2pass");
			Assert.True(fixture.Pump(() => Get<Control>(connect, "lblErrorMessage").Text.Contains("wrong")));
			Enter(connect, password);
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Connected));
		}

		/// <summary>The connect pane shown for a connected carol logs her out on its button.</summary>
		[Fact]
		public void TheConnectPaneOfAConnectedAccountLogsItOut()
		{
			var info = Carol();
			typeof(Outlook2016AddIn.ThisAddIn).GetMethod("Connect", Members).Invoke(fixture.AddIn, new object[] { info, null });
			var connect = Pane<SpAccountConnect>();
			Click(Get(connect, "btnConnect"));
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Disconnected));
		}

		/// <summary>
		/// The change pane refuses empty fields, a weak password and a mismatch with their texts; a valid change
		/// is the password that logs in afterwards.
		/// </summary>
		[Fact]
		public void ChangePasswordRefusesBadInputThenTheNewOneLogsIn()
		{
			var info = Carol();
			var details = Details();
			Click(Get(details, "btnChangePassword"));
			SpAccountChangePassword change = null;
			Assert.True(fixture.Pump(() => (change = Pane<SpAccountChangePassword>()) != null));

			Assert.Equal("Enter the password.", ChangeText(change, "", "", ""));
			Assert.Equal("Enter the new password.", ChangeText(change, password, "", ""));
			Assert.StartsWith("The password needs at least 8 characters", ChangeText(change, password, "weak", "weak"));
			Assert.Equal("The passwords do not match.", ChangeText(change, password, "Changed3pass", "Changed3pas"));
			Assert.Equal("The new password is set.", ChangeText(change, password, "Changed3pass", "Changed3pass"));
			password = "Changed3pass";

			Click(Get(details, "btnConnect"));
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Disconnected));
			Enter(Connect(Get(details, "btnConnect")), password);
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Connected));
		}

		/// <summary>
		/// The Restore link of the connect pane opens the reset pane, which logs out, refuses a wrong texted code
		/// and restores access with the right one and a new password.
		/// </summary>
		[Fact]
		public void ResetPasswordWithTheTextedCodeRestoresAccess()
		{
			var info = Carol();
			var details = Details();
			Click(Get(details, "btnConnect"));
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Disconnected));
			Click(Get(Connect(Get(details, "btnConnect")), "btnRestore"));
			SpAccountResetPassword reset = null;
			Assert.True(fixture.Pump(() => (reset = Pane<SpAccountResetPassword>()) != null && Get<Control>(reset, "btnReset").Enabled));

			var code = Code();
			var restored = password == "Restored4pass" ? "Restored5pass" : "Restored4pass";
			Reset(reset, code == "111111" ? "222222" : "111111", restored);
			Assert.True(fixture.Pump(() => Get<Control>(reset, "lblErrorMessage").Text == "The code or the password is wrong."));
			Reset(reset, code, restored);
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Connected));
			Assert.Equal("The new password is set.", Get<Control>(reset, "lblErrorMessage").Text);
			password = restored;
		}

		/// <summary>
		/// Delete on the details pane, confirmed, takes carol's box off the list and saves her as deleted; the
		/// pane's Refresh brings the account back.
		/// </summary>
		[Fact]
		public void DeleteConfirmedTakesTheAccountOffUntilARefresh()
		{
			Carol();
			var details = Details();
			Modal(() => Click(Get(details, "btnDelete")), () =>
			{
				var yes = Application.OpenForms.Cast<Form>().Where(f => f.Modal).SelectMany(All).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
				yes?.PerformClick();
				return yes != null;
			});

			var accounts = Accounts();
			Assert.Null(Box(accounts));
			Assert.Equal("true", Saved().Element("IsDeleted").Value);
			Click(Get(accounts, "btnRefreshAccounts"));
			Assert.True(fixture.Pump(() => Box(accounts) != null));
			Assert.False(Get<IAccountInfo>(Box(accounts), "accountInfo").IsDeleted);
		}

		/// <summary>
		/// A language chosen on the settings pane re-applies the open panes' resources; the account box keeps the
		/// layout a newly opened pane gives it, with its service tile as wide as its text; the details pane keeps its account.
		/// </summary>
		[Fact]
		public void ALanguageChangeKeepsTheAccountBoxLayout()
		{
			var info = Carol();
			var accounts = Accounts();
			var tile = All(Box(accounts)).OfType<ScServiceDomain>().First();
			Assert.True(tile.Width >= tile.GetPreferredSize(Size.Empty).Width);
			var flow = Get<Control>(accounts, "flpAccounts");
			var layout = All(Box(accounts)).Select(c => c.Bounds).Prepend(flow.Bounds with { Width = 0 }).ToList();

			fixture.Session.Application.Ribbons.Models[fixture.Session.Explorer].Find("btnSettings").Click();
			SpSettings settings = null;
			Assert.True(fixture.Pump(() => (settings = Pane<SpSettings>()) != null));
			var changed = (Delegate)Get(settings, "LocalizationChanged");
			try
			{
				changed.DynamicInvoke(settings, CultureInfo.GetCultureInfo("en").Create());
				Assert.Equal(layout, All(Box(accounts)).Select(c => c.Bounds).Prepend(flow.Bounds with { Width = 0 }));
				var details = Details();
				changed.DynamicInvoke(settings, ((CultureInfo)null).Create());
				Assert.Equal((string)info.Account, Get<Control>(details, "lblAccount").Text);
			}
			finally
			{
				changed.DynamicInvoke(settings, ((CultureInfo)null).Create());
			}
		}

		/// <summary>
		/// Carol's box re-initialized with a recommended version above the add-in's shows the update link, and the
		/// pane's table grows to the flow panel's bottom without a resize, so the link's row is not cut off.
		/// </summary>
		[Fact]
		public void ABoxThatGainsTheUpdateLinkIsNotCutOff()
		{
			var info = new AccountInfoHelper(Carol()) { VersionRecommended = new AppVersion("9.9.9.9") };
			var accounts = Accounts();
			Control table = Get<Control>(accounts, "tlpControlsPanel"), flow = Get<Control>(accounts, "flpAccounts");
			Assert.True(fixture.Pump(() => table.Height == flow.Bottom));
			var height = Box(accounts).Height;
			typeof(SpAccounts).GetMethod("AddAccountBox", Members).Invoke(accounts, new object[] { info });
			Assert.True(Get<Control>(Box(accounts), "lnkVersionUpdate").Visible && Box(accounts).Height > height);
			Assert.True(fixture.Pump(() => table.Height == flow.Bottom && flow.Height >= Box(accounts).Bottom));
		}

		/// <summary>
		/// Saved accounts that were stored without domain entries are saved again, with their client settings, and
		/// read back.
		/// </summary>
		[Fact]
		public void SavedAccountsWithoutDomainsAreSavedAgainWithTheirSettings()
		{
			var stored = "<ArrayOfAccountInfoHelper><AccountInfoHelper><Account>carol@example.com</Account><ServiceId>example</ServiceId>"
				+ "<Settings LimitResource=\"5\" PasswordMin=\"8\" PasswordMax=\"20\" /></AccountInfoHelper></ArrayOfAccountInfoHelper>";

			var saved = AccountInfoHelper.XmlSerialize(AccountInfoHelper.XmlDeserialize(stored, null));

			var loaded = (AccountInfoHelper)Assert.Single(AccountInfoHelper.XmlDeserialize(saved, null));
			Assert.Equal((EmailAddress)AddInFixture.Carol, loaded.Account);
			Assert.Equal(8, loaded.Settings?.PasswordMin);
		}

		/// <summary>
		/// Carol registered and connected: her box on a newly opened accounts pane (after a Refresh when she has none);
		/// an unregistered carol goes through the wizard from the box (bad inputs first), a disconnected one logs in
		/// on the connect pane.
		/// </summary>
		private IAccountInfo Carol()
		{
			var accounts = Accounts();
			if (Box(accounts) == null)
			{
				Click(Get(accounts, "btnRefreshAccounts"));
				Assert.True(fixture.Pump(() => Box(accounts) != null));
			}
			var info = Get<IAccountInfo>(Box(accounts), "accountInfo");
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Unregistered || info.ClientState >= ClientStateEnum.Disconnected));
			if (info.RegisterState != RegistrationStatusEnum.On)
			{
				Modal(() => Click(Get(Box(accounts), "btnAction")),
					() => Wizard("RegStageCredentials", page => { }),
					() => Wizard("RegStageCheckingCode", page => { }),
					() => Wizard("RegStageCheckingCode", page => Get<Control>(page, "txtCode").Text = Code() == "111111" ? "222222" : "111111"),
					() => Wizard("RegStageCheckingCode", page => Get<Control>(page, "txtCode").Text = Code()),
					() => Wizard("RegStageSetPassword", page =>
					{
						Get<Control>(page, "txtPassword").Text = password;
						Get<Control>(page, "txtConfirmPassword").Text = password + "x";
					}),
					() => Wizard("RegStageSetPassword", page => Get<Control>(page, "txtConfirmPassword").Text = password));
				info = Get<IAccountInfo>(Box(accounts), "accountInfo");
			}
			else if (info.ClientState != ClientStateEnum.Connected)
			{
				Enter(Connect(Get(Box(accounts), "btnAction")), password);
			}
			Assert.True(fixture.Pump(() => info.ClientState == ClientStateEnum.Connected));
			return info;
		}

		/// <summary>
		/// On a tick of the wizard that is idle on that page with Next enabled inside it: keeps the page's text shown
		/// after the previous Next (not the password rule it shows up front), fills the page and clicks Next; false to wait.
		/// </summary>
		private static bool Wizard(string page, Action<object> fill)
		{
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "RegistrationForm");
			var current = form == null ? null : Get(form, "current");
			var next = form == null ? null : Get<Control>(form, "btnNext");
			if (current?.GetType().Name != page || Get(form, "running") != null || !next.Enabled
				|| !form.ClientRectangle.Contains(form.RectangleToClient(next.RectangleToScreen(next.ClientRectangle))))
			{
				return false;
			}
			if (Get<Control>(current, "lblErrorMessage") is Control text && text.Visible && text.Text != "" && !text.Text.StartsWith("The password needs"))
				wizardTexts.Add(text.Text);
			fill(current);
			Click(next);
			return true;
		}

		/// <summary>
		/// Runs open, which shows a modal dialog, while a timer tries the steps in turn on each tick; a dialog still
		/// open after 60 s is closed and the test fails.
		/// </summary>
		private static void Modal(Action open, params Func<bool>[] steps)
		{
			var next = 0;
			var deadline = DateTime.Now.AddSeconds(60);
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					if (next < steps.Length && steps[next]())
						next++;
					else if (DateTime.Now > deadline)
						Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
				};
				timer.Start();
				open();
			}
			Assert.Equal(steps.Length, next);
		}

		/// <summary>A new accounts pane from the ribbon's Accounts button.</summary>
		private SpAccounts Accounts()
		{
			var old = Pane<SpAccounts>();
			fixture.Session.Application.Ribbons.Models[fixture.Session.Explorer].Find("btnAccounts").Click();
			Assert.True(fixture.Pump(() => Pane<SpAccounts>() != old && Pane<SpAccounts>() != null));
			return Pane<SpAccounts>();
		}

		/// <summary>The details pane from the Details button of carol's box on a new accounts pane.</summary>
		private SpAccountDetails Details()
		{
			Click(Get(Box(Accounts()), "btnDetails"));
			SpAccountDetails details = null;
			Assert.True(fixture.Pump(() => (details = Pane<SpAccountDetails>()) != null));
			return details;
		}

		/// <summary>The connect pane that a Connect button opens.</summary>
		private SpAccountConnect Connect(object button)
		{
			Click(button);
			SpAccountConnect connect = null;
			Assert.True(fixture.Pump(() => (connect = Pane<SpAccountConnect>()) != null && Get<Control>(connect, "txtPassword").Enabled));
			return connect;
		}

		private static void Enter(SpAccountConnect connect, string text)
		{
			Get<Control>(connect, "txtPassword").Text = text;
			Click(Get(connect, "btnConnect"));
		}

		/// <summary>The change pane's message after a click on Change password with these entries.</summary>
		private string ChangeText(SpAccountChangePassword change, string old, string changed, string confirm)
		{
			Get<Control>(change, "txtOldPassword").Text = old;
			Get<Control>(change, "txtNewPassword").Text = changed;
			Get<Control>(change, "txtConfirmPassword").Text = confirm;
			var label = Get<Control>(change, "lblErrorMessage");
			label.Text = "";
			Click(Get(change, "btnChange"));
			fixture.Pump(() => label.Text != "" && label.Text != "Checking...", 10);
			return label.Text;
		}

		private static void Reset(SpAccountResetPassword reset, string code, string newPassword)
		{
			Get<Control>(reset, "txtApproveCode").Text = code;
			Get<Control>(reset, "txtNewPwd").Text = newPassword;
			Get<Control>(reset, "txtConfirmPwd").Text = newPassword;
			Get<Control>(reset, "lblErrorMessage").Text = "";
			Click(Get(reset, "btnReset"));
		}

		/// <summary>A data file of the service stand-in, edited.</summary>
		private void Service(string file, Action<XDocument> edit)
		{
			var path = Path.Combine(fixture.Root, "data", "Outlook2016AddIn", "service", file);
			var document = XDocument.Load(path);
			edit(document);
			document.Save(path);
		}

		/// <summary>Carol's entry in the accounts the add-in saved in its settings.</summary>
		private static XElement Saved() =>
			XElement.Parse(SettingsManager.RegisteredAccountsXmlSerialized).Elements().Single(e => e.Element("Account").Value == AddInFixture.Carol);

		/// <summary>The approve code the service stand-in last texted to carol.</summary>
		private string Code() =>
			File.ReadAllText(Path.Combine(fixture.Root, "data", "Outlook2016AddIn", "service", "sms", AddInFixture.Carol + ".txt")).Trim().Split(' ').Last();

		private ScAccountBox Box(SpAccounts accounts) =>
			All(accounts).OfType<ScAccountBox>().FirstOrDefault(b => Get<IAccountInfo>(b, "accountInfo")?.Account == (EmailAddress)AddInFixture.Carol);

		private T Pane<T>() where T : Control =>
			fixture.Session.Application.TaskPanes.ToList().Select(p => p.Control).OfType<T>().LastOrDefault(p => !p.IsDisposed);

		private static IEnumerable<Control> All(Control control) =>
			control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		private static void Click(object control) =>
			typeof(Control).GetMethod("OnClick", Members).Invoke(control, new object[] { EventArgs.Empty });

		private static object Get(object target, string name)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (field != null)
					return field.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		private static T Get<T>(object target, string name) => (T)Get(target, name);
	}
}
