using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Outlook2016AddIn;
using Outlook2016AddIn.UI;
using OutlookHost;
using Xunit;

namespace Tests.AddIn
{
	public class StartTests
	{
		/// <summary>
		/// Job 1: the host loads the add-in through the VSTO lifecycle; the first timer tick initializes it and the
		/// client manager (ClientAPI, loaded by name) gets ready; the explorer's ribbon names callbacks of the ribbon.
		/// </summary>
		[Fact]
		public void AddInStartsInTheHostWithItsRibbonAndAReadyClientManager()
		{
			var options = new HostOptions { AddIn = typeof(ThisAddIn).Assembly.Location, DataDir = Path.Combine(Path.GetTempPath(), "OutlookHost-" + Guid.NewGuid()) };
			options.Accounts.Add("alice@example.com");
			options.Accounts.Add("bob@example.com");
			var session = HostSession.Start(options, false);
			try
			{
				Assert.NotNull(session.AddIn);
				var isReady = typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn.Utils.ClientFactory")
					.GetProperty("IsClientManagerReady", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				var deadline = DateTime.Now.AddSeconds(60);
				while (!(bool)isReady.GetValue(null) && DateTime.Now < deadline)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(20);
				}
				Assert.True((bool)isReady.GetValue(null));

				var xml = XElement.Parse(new Ribbon().GetCustomUI("Microsoft.Outlook.Explorer"));
				var callbacks = xml.DescendantsAndSelf().SelectMany(e => e.Attributes())
					.Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on") || a.Name.LocalName == "loadImage")
					.Select(a => a.Value).Distinct().ToList();
				Assert.Contains("Button_Action", callbacks);
				var methods = typeof(Ribbon).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name).ToList();
				Assert.All(callbacks, name => Assert.Contains(name, methods));

				var accounts = session.Application.Ribbons.Models[session.Explorer].Find("btnAccounts");
				Assert.False(string.IsNullOrEmpty(accounts.Label));
				Assert.NotEqual("btnAccounts", accounts.Label);
			}
			finally
			{
				session.Close();
			}
		}
	}
}
