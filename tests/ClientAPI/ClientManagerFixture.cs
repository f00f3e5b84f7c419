using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientTypes;
using Xunit;

namespace Tests.ClientAPI
{
	/// <summary>
	/// A client manager made as the add-in's ClientFactory makes it (loaded by name, settings text, machine,
	/// version, then InitSettings), over the client core stand-in with its service in a folder of its own.
	/// The service directory is the stand-in's default one (example.com: alice, bob, carol; example.org: dave).
	/// </summary>
	internal sealed class ClientManagerFixture : IDisposable
	{
		public const string Password = "secret1";

		public readonly string Dir = Path.Combine(Path.GetTempPath(), "ClientApiTests", Guid.NewGuid().ToString("N"));
		public readonly IRdClientManager Manager;

		public ClientManagerFixture()
		{
			var managerType = Assembly.Load("ClientAPI").GetType("ClientAPI.RdClientManagerImpl");
			var versionInfo = "# test settings\nServiceDir=" + Path.Combine(Dir, "service");
			Manager = (IRdClientManager)Activator.CreateInstance(managerType, versionInfo, Environment.MachineName, new AppVersion(1, 0, 0, 0));
			Manager.InitSettings(Path.Combine(Dir, "data"), Path.Combine(Dir, "log"));
		}

		/// <summary>
		/// Hands out the core's events until the condition holds.
		/// </summary>
		public void WaitFor(Func<bool> condition)
		{
			var until = DateTime.Now.AddSeconds(10);
			while (!condition())
			{
				Assert.True(DateTime.Now < until, "timed out");
				Manager.DispatchClientsEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// The approve code the service "texted" to the login last.
		/// </summary>
		public string ApproveCode(string login)
		{
			return File.ReadAllText(Path.Combine(Dir, "service", "sms", login + ".txt")).Trim().Split(' ').Last();
		}

		public IRdClient Client(string login)
		{
			var created = Manager.CreateClient(ClientKeyExt.Create((EmailAddress)login, "example"));
			Assert.False(created.IsError(), created.ErrorCode);
			return created.Value;
		}

		/// <summary>
		/// Runs a flow that reports through an OperationResultHandler and gives its result.
		/// </summary>
		public IResult Run(Func<OperationResultHandler, IResult> start)
		{
			IResult result = null;
			var finished = false;
			Assert.False(start(r => { result = r; finished = true; }).IsError());
			WaitFor(() => finished);
			return result;
		}

		public IResult<T> Run<T>(Func<OperationResultHandler<T>, IResult> start)
		{
			IResult<T> result = null;
			Assert.False(start(r => result = r).IsError());
			WaitFor(() => result != null);
			return result;
		}

		/// <summary>
		/// A client of the login registered with the texted approve code and Password, connected.
		/// </summary>
		public IRdClient Registered(string login)
		{
			var client = Client(login);
			var result = Run(done => client.Register((hint, apply, prev) => apply(ApproveCode(login).CreateResult()),
				(apply, prev) => apply(Password.CreateResult()), apply => apply(Password.CreateResult()), done));
			Assert.False(result.IsError(), result?.ToString());
			return client;
		}

		public IResult Login(IRdClient client, params string[] passwords)
		{
			var tries = new Queue<string>(passwords);
			return Run(done => client.Login((apply, prev) => apply(tries.Dequeue().CreateResult()), null, done));
		}

		public StealthLink Upload(IRdClient sender, byte[] content, params string[] addressees)
		{
			var link = StealthLink.Empty;
			var result = Run(done => sender.StartUpload(content, addressees.Select(a => (EmailAddress)a), RestrictionsEnum.FullAccess,
				(id, obtained) => link = obtained.Value, null, (id, r) => done(r)));
			Assert.False(result.IsError(), result?.ToString());
			return link;
		}

		public IResult<ICryptocontent> Download(IRdClient client, StealthLink link, string sender, string fileName = null)
		{
			return Run<ICryptocontent>(done => fileName == null
				? client.StartDownload(link, (EmailAddress)sender, p => { }, done)
				: client.StartDownload(link, (EmailAddress)sender, fileName, p => { }, done));
		}

		public void Dispose()
		{
			Manager.Dispose();
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
