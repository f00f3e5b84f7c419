using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientTypes;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn;
using OutlookHost;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// One start of the add-in in the host for every add-in test: the client factory keeps a released manager released,
	/// so the add-in starts once per test process. Its data, settings and the service's state live in a fresh folder.
	/// </summary>
	public sealed class AddInFixture : IDisposable
	{
		public const string Alice = "alice@example.com", Bob = "bob@example.com", Carol = "carol@example.com";

		public string Root { get; } = Path.Combine(Path.GetTempPath(), "Outlook2016AddIn-tests-" + Guid.NewGuid().ToString("N"));
		public HostSession Session { get; }
		public ThisAddIn AddIn => (ThisAddIn)Session.AddIn.AddIn;

		public AddInFixture()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
			var options = new HostOptions { AddIn = typeof(ThisAddIn).Assembly.Location, DataDir = Path.Combine(Root, "host") };
			options.Accounts.Add(Alice);
			options.Accounts.Add(Bob);
			options.Accounts.Add(Carol);
			Session = HostSession.Start(options, false);
			var isReady = typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn.Utils.ClientFactory")
				.GetProperty("IsClientManagerReady", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			Pump(() => (bool)isReady.GetValue(null), 60);
		}

		/// <summary>Runs the host's message loop until the condition holds or the time is up; returns the condition.</summary>
		public bool Pump(Func<bool> until, int seconds = 30)
		{
			var deadline = DateTime.Now.AddSeconds(seconds);
			while (!until() && DateTime.Now < deadline)
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(20);
			}
			return until();
		}

		public const string Password = "secret1";

		/// <summary>
		/// The account registered (with the texted approve code) or logged in with Password through the add-in's
		/// RegistrationHelper (service "example" of the service stand-in's directory), stage by stage as its wizard runs them, then handed to the add-in as RegisterAndAddAccount does.
		/// An account that is already connected is returned as it is.
		/// </summary>
		public IAccountInfo Connected(string login)
		{
			var addIn = AddIn;
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var getAccount = typeof(ThisAddIn).GetMethod("GetAccount", flags, null, new[] { typeof(EmailAddress), typeof(bool), typeof(bool) }, null);
			if (getAccount.Invoke(addIn, new object[] { (EmailAddress)login, true, true }) is IAccountInfo connected)
				return connected;
			// As RegisterAndAddAccount: a client the add-in holds for the account (disconnected, or made by a refresh) goes first.
			var clients = (System.Collections.Generic.IDictionary<ClientKey, System.Collections.Generic.KeyValuePair<IAccountInfo, IRdClient>>)
				typeof(ThisAddIn).GetProperty("Clients", flags).GetValue(addIn);
			if (clients.TryGetValue(new ClientKey((EmailAddress)login, "example"), out var held))
				typeof(ThisAddIn).GetMethod("DetachRdClient", flags).Invoke(addIn, new object[] { held });

			var asm = typeof(ThisAddIn).Assembly;
			var registrationType = asm.GetType("Outlook2016AddIn.Interfaces.IRegistration");
			var stageType = asm.GetType("Outlook2016AddIn.Interfaces.StageEnum");
			var registration = Activator.CreateInstance(asm.GetType("Outlook2016AddIn.Helpers.RegistrationHelper"));
			registration.GetType().GetProperty("Account").SetValue(registration, (EmailAddress)login);
			registration.GetType().GetProperty("ServiceId").SetValue(registration, "example");
			var stage = Enum.Parse(stageType, "seEnterCredentials");
			while (stage.ToString() != "seFinished")
			{
				if (stage.ToString() == "seRegtrApproveCode")
				{
					var sms = Path.Combine(Root, "data", "Outlook2016AddIn", "service", "sms", login + ".txt");
					registration.GetType().GetProperty("ApproveCode").SetValue(registration, System.IO.File.ReadAllText(sms).Trim().Split(' ').Last());
				}
				registration.GetType().GetProperty("Password").SetValue(registration, Password);
				var current = stage;
				var run = System.Threading.Tasks.Task.Run(() => (IResult)registrationType.GetMethod("CheckNextStage").Invoke(registration, new[] { current }));
				Pump(() => run.IsCompleted, 60);
				Assert.False(run.Result.IsError(), $"{current}: {run.Result}");
				stage = run.Result.GetType().GetProperty("Value").GetValue(run.Result);
				Assert.NotEqual("seUnknown", stage.ToString());
			}
			var client = registrationType.GetMethod("WithdrawClientValue").Invoke(registration, null);
			((IDisposable)registration).Dispose();
			typeof(ThisAddIn).GetMethod("AddAccount", flags).Invoke(addIn, new[] { client });
			var info = (IAccountInfo)client.GetType().GetProperty("Key").GetValue(client);
			typeof(ThisAddIn).GetMethod("StateChangedUpdatables", flags).Invoke(addIn, new object[] { info });
			typeof(ThisAddIn).GetMethod("SaveAccountsSettings", flags).Invoke(addIn, null);
			return info;
		}

		/// <summary>
		/// A secure mail from alice to the addressee, composed in the host's New Mail inspector (where ThisAddIn gives it its
		/// compose controller) with the body and the files attached, and sent; the copy that arrived in the addressee's Inbox.
		/// </summary>
		public HostMailItem SecureMail(string to, string subject, string body, params string[] files)
		{
			Connected(Alice);
			var mail = Session.Application.CreateMail(Session.Application.HostSession.FindAccount(Alice));
			mail.To = to;
			mail.Subject = subject;
			mail.HTMLBody = body;
			foreach (var file in files)
				mail.Attachments.Add(file);
			mail.Display();
			Assert.True(Pump(() => ComposeController(mail) is object c && c.GetType().GetField("emailDetailsPane", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c) != null, 10));
			mail.Send();
			var inbox = Session.Application.HostSession.FindAccount(to).Inbox;
			Assert.True(Pump(() => inbox.Items.Any(m => m.Subject == subject), 30), subject + " not delivered");
			return inbox.Items.Single(m => m.Subject == subject);
		}

		/// <summary>The compose controller that ThisAddIn keeps for the mail, if any.</summary>
		public Outlook2016AddIn.Controllers.EmailComposeController ComposeController(HostMailItem mail) =>
			((System.Collections.Generic.IEnumerable<Outlook2016AddIn.Controllers.EmailComposeController>)typeof(ThisAddIn)
				.GetMethod("GetWrappersList", BindingFlags.Instance | BindingFlags.NonPublic)
				.MakeGenericMethod(typeof(Outlook2016AddIn.Controllers.EmailComposeController)).Invoke(AddIn, null))
				.FirstOrDefault(c => c.GetType().GetField("mailItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c) == mail);

		/// <summary>The add-in's client of the account.</summary>
		public IRdClient Client(string login) =>
			((System.Collections.Generic.IDictionary<ClientKey, System.Collections.Generic.KeyValuePair<IAccountInfo, IRdClient>>)typeof(ThisAddIn)
				.GetProperty("Clients", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AddIn))
				.Values.Single(c => c.Key.Account == (EmailAddress)login).Value;

		/// <summary>A file of that name and text in a folder of its own.</summary>
		public string File(string name, string content)
		{
			var path = Path.Combine(Root, Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, content);
			return path;
		}

		public void Dispose() => Session.Close();
	}

	[CollectionDefinition("AddIn")]
	public class AddInCollection : ICollectionFixture<AddInFixture> { }
}
