using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Outlook2016AddIn;
using Outlook2016AddIn.UI;
using Xunit;

namespace Tests.AddIn
{
	[Collection("AddIn")]
	public class StartTests
	{
		private readonly AddInFixture fixture;

		public StartTests(AddInFixture fixture) => this.fixture = fixture;

		/// <summary>
		/// The host loads the add-in through the VSTO lifecycle; the first timer tick initializes it and the
		/// client manager (ClientAPI, loaded by name) gets ready; the explorer's ribbon names callbacks of the ribbon.
		/// </summary>
		[Fact]
		public void AddInStartsInTheHostWithItsRibbonAndAReadyClientManager()
		{
			var session = fixture.Session;
			Assert.NotNull(session.AddIn);
			var isReady = typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn.Utils.ClientFactory")
				.GetProperty("IsClientManagerReady", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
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
	}
}
