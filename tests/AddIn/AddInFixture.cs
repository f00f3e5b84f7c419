using System;
using System.IO;
using System.Reflection;
using System.Threading;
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

		public void Dispose() => Session.Close();
	}

	[CollectionDefinition("AddIn")]
	public class AddInCollection : ICollectionFixture<AddInFixture> { }
}
