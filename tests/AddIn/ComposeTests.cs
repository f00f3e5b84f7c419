/*
 * Exercises the add-in's compose path through the host session that the fixture provides. Each
 * test composes a mail from alice in an inspector with `Compose` and waits for the compose
 * controller and its details pane. It then sends, saves or discards the mail and checks the
 * addressee's Inbox, alice's folders or the security bar's text. Private controller state is
 * reached by reflection through `Field` and `Members`. `RefusedSend` checks that a refused send
 * leaves the mail untouched and shows the tab that failed. `Download` resolves a link through a
 * service client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using OutlookHost;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// A mail composed in the host's New Mail inspector, where ThisAddIn's NewInspector handler gives it an
	/// EmailComposeController with its security bar and details pane, and sent by the inspector's Send.
	/// </summary>
	[Collection("AddIn")]
	public class ComposeTests
	{
		/// <summary>
		/// With NonPublic and Static, `GetField` and `GetMethod` reach private and static members.
		/// A private field declared on a base type is still not found, because no DeclaredOnly walk
		/// is done.
		/// </summary>
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// `RefusedSend` compares the whole body exactly, and other tests search for its paragraph
		/// text, so those assertions must change along with it.
		/// </summary>
		private const string Body = "<html><body><p>the secret body</p></body></html>";
		private readonly AddInFixture fixture;

		public ComposeTests(AddInFixture fixture) => this.fixture = fixture;

		[Fact]
		public void SecureSendLeavesALinkThatTheServiceResolvesToTheBodyAndAttachment()
		{
			fixture.Connected(AddInFixture.Alice);
			fixture.Connected(AddInFixture.Bob);
			var mail = Compose("secure send", AddInFixture.Bob, fixture.File("report.txt", "quarterly numbers"));

			var received = Send(mail, AddInFixture.Bob);
			// Once the mail is sent, the fixture no longer returns a controller for it.
			Assert.Null(fixture.ComposeController(mail));
			// A secured send replaces the body, and the attached file reaches the addressee only
			// as one hidden attachment.
			Assert.DoesNotContain("the secret body", received.HTMLBody);
			Assert.True(received.AttachmentList.Single().IsHidden);
			// This is the argument array for a call with an out parameter; reflection writes the
			// found link back into index 1.
			var found = new object[] { received, null };
			Assert.True((bool)AddInType("Helpers.OutlookHelper").GetMethod("GetStealthLink", Members).Invoke(null, found));
			var link = (StealthLink)found[1];
			// The link, converted to a string, must appear both in the received body and in the
			// copy in alice's Sent Items.
			Assert.Contains((string)link, received.HTMLBody);
			Assert.Contains(Account(AddInFixture.Alice).GetFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<HostMailItem>(), m => m.HTMLBody.Contains(link));

			var bob = fixture.Client(AddInFixture.Bob);
			// The link resolves to an XML list of resources, each with its own link. The
			// attachment is found by its display name and downloaded a second time.
			var structure = Download(bob, link).XmlDeserialize<List<RdResource>>();
			Assert.Contains("the secret body", structure.Single(r => r.Type == ResourceTypeEnum.rrteBodyHtml).Base64);
			Assert.Equal("quarterly numbers", Download(bob, structure.Single(r => r.DisplayText == "report.txt").Link));
		}

		[Fact]
		public void UnprotectedSendLeavesTheMailAsItIs()
		{
			var mail = Compose("unprotected send", AddInFixture.Bob, fixture.File("plain.txt", "open numbers"));
			// Switching the bar to Unprotected before Send makes the mail arrive with its own body
			// and a visible attachment.
			Bar(mail).CryptoMode = SecureModeEnum.Unprotected;

			var received = Send(mail, AddInFixture.Bob);
			Assert.Contains("the secret body", received.HTMLBody);
			Assert.Equal("open numbers", System.IO.File.ReadAllText(received.AttachmentList.Single(a => !a.IsHidden).PathName));
			// No property of the received mail may have a key ending in the stealth-link header
			// name.
			Assert.DoesNotContain(received.Properties.Values.Keys, k => k.EndsWith("X-Stealth-Link"));
		}

		[Fact]
		public void ASecuredDraftIsNotSaved()
		{
			var mail = Compose("secured draft", AddInFixture.Bob, fixture.File("report.txt", "quarterly numbers"));
			// Saving a secured mail puts nothing in Drafts and leaves an explanation on the bar
			// instead.
			mail.Save();
			Assert.DoesNotContain(Account(AddInFixture.Alice).GetFolder(OlDefaultFolders.olFolderDrafts).Items.Cast<HostMailItem>(), m => m.Subject == mail.Subject);
			Assert.Equal("A secured message is not saved as a draft.", Bar(mail).Controls.Find("txtInfo", true)[0].Text);
			// Without the discard, the inspector stays open in the shared fixture.
			Discard(mail);
		}

		[Fact]
		public void AnEmptyFileIsRefusedOnTheAttachmentsTab()
		{
			fixture.Connected(AddInFixture.Alice);
			var mail = Compose("empty file", AddInFixture.Bob, fixture.File("empty.txt", ""));
			Assert.Equal("The file is empty.", RefusedSend(mail, EmailDetailsEnum.edeAttachments));
		}

		[Fact]
		public void ARestrictedFileTypeIsRefusedOnTheAttachmentsTab()
		{
			fixture.Connected(AddInFixture.Alice);
			var mail = Compose("restricted type", AddInFixture.Bob, fixture.File("setup.exe", "MZ"));
			Assert.StartsWith("Files of this type are blocked.", RefusedSend(mail, EmailDetailsEnum.edeAttachments));
		}

		[Fact]
		public void AnExternalUserWithoutPhoneIsRefusedOnTheExternalUsersTab()
		{
			fixture.Connected(AddInFixture.Alice);
			// This outside address is given no phone number, so the details pane must ask for one.
			var mail = Compose("external user", "eve@outside.example.net", fixture.File("report.txt", "quarterly numbers"));
			Assert.Contains("eve@outside.example.net", RefusedSend(mail, EmailDetailsEnum.edeExternalUsers));
		}

		/// <summary>An external user's box whose phone the service found incorrect passes once a complete number is typed.</summary>
		[Fact]
		public void AnExternalUsersCorrectedPhoneIsAccepted()
		{
			using (var box = new ScExtUserBox())
			{
				((IInitablePane<User, IEnumerable<ICountryPhoneCode>>)box).Init(new User((EmailAddress)"eve@outside.example.net") { CheckResult = UserCheckResultEnum.PhoneInvalid }, null);
				// `txtPhone` is private to the box and is reached by reflection.
				var phone = (ScPhoneNumberBox)Field(box, "txtPhone");
				phone.CountryCodeSelectedIndex = 0;
				phone.Text = "412345678";
				// The empty list of validation results means the box accepts the corrected phone;
				// the context passed is null.
				Assert.Empty(((IValidatableObject)box).Validate(null));
			}
		}

		[Fact]
		public void ARecallTimeTooEarlyIsRefusedOnTheScheduledRecallTab()
		{
			fixture.Connected(AddInFixture.Alice);
			var mail = Compose("early recall", AddInFixture.Bob, fixture.File("report.txt", "quarterly numbers"));
			var details = (SpEmailDetails)Field(fixture.ComposeController(mail), "emailDetailsPane");
			details.GetType().GetMethod("ShowTab", Members).Invoke(details, new object[] { EmailDetailsEnum.edeScheduledRecall });
			var schedule = details.Controls.Find("pnlScheduleRecall", true).OfType<StbScheduleRecall>().Single();
			((RadioButton)Field(schedule, "btnEnabled")).Checked = true;
			// The earliest time chosen a minute ago: the pane's minute timer has not moved it on yet.
			schedule.GetType().GetField("selectedDate", Members).SetValue(schedule, DateTime.Now.AddMinutes(4));
			// Four minutes ahead is below the five-minute minimum, so the send is refused on this
			// tab.
			Assert.Equal("Choose a recall time at least five minutes from now.", RefusedSend(mail, EmailDetailsEnum.edeScheduledRecall));
		}

		[Fact]
		public void ARefusedRecipientIsNamedAndOnceRemovedTheMailSends()
		{
			fixture.Connected(AddInFixture.Alice);
			fixture.Connected(AddInFixture.Bob);
			// The second recipient "bo" is refused by the service, so the send stops without
			// anything being delivered.
			var mail = Compose("removed recipient", AddInFixture.Bob + "; bo", fixture.File("report.txt", "quarterly numbers"));
			mail.Send();
			// `sendingStage` is compared by its text because its enum type is not referenced here.
			// The value "Undefined" means the send attempt has ended.
			Assert.True(fixture.Pump(() => Field(fixture.ComposeController(mail), "sendingStage").ToString() == "Undefined", 30));
			Assert.Equal("The user bo is not valid.", Bar(mail).Controls.Find("txtInfo", true)[0].Text);

			// With only bob left as recipient, `Send` asserts that the mail arrives.
			mail.To = AddInFixture.Bob;
			Send(mail, AddInFixture.Bob);
		}

		/// <summary>A New Mail from alice with the body in an inspector, the file attached once its controller and details pane are there.</summary>
		private HostMailItem Compose(string subject, string to, string file)
		{
			var mail = fixture.Session.Application.CreateMail(Account(AddInFixture.Alice));
			mail.To = to;
			mail.Subject = subject;
			mail.HTMLBody = Body;
			// Displaying the mail opens the inspector. The wait then polls until both the
			// controller and its details pane exist, for up to 10.
			mail.Display();
			Assert.True(fixture.Pump(() => fixture.ComposeController(mail) != null && Field(fixture.ComposeController(mail), "emailDetailsPane") != null, 10));
			mail.Attachments.Add(file);
			return mail;
		}

		/// <summary>The inspector's Send, then the copy that arrived in the addressee's Inbox.</summary>
		private HostMailItem Send(HostMailItem mail, string addressee)
		{
			// The bar is taken before Send because the controller is gone after a successful send.
			// Its `txtInfo` text becomes the failure message if nothing arrives.
			var bar = Bar(mail);
			mail.Send();
			var inbox = Account(addressee).Inbox;
			if (!fixture.Pump(() => inbox.Items.Cast<HostMailItem>().Any(m => m.Subject == mail.Subject), 30))
				Assert.Fail(bar.Controls.Find("txtInfo", true)[0].Text);
			// `Single` relies on each test using its own subject, because the accounts are shared
			// across the "AddIn" collection.
			return inbox.Items.Cast<HostMailItem>().Single(m => m.Subject == mail.Subject);
		}

		/// <summary>
		/// The inspector's Send, refused by validation: the text on the security bar, once the tab that failed is shown and the
		/// composed body and attachments are back. The refused mail is then discarded.
		/// </summary>
		private string RefusedSend(HostMailItem mail, EmailDetailsEnum tab)
		{
			// The controller is captured up front so that the wait does not depend on the
			// fixture's lookup after Send.
			var controller = fixture.ComposeController(mail);
			// The attachment names are recorded so they can be compared after the refusal. A
			// refused send must give back the same files in the same order.
			var attachments = mail.AttachmentList.Select(a => a.DisplayName).ToList();
			mail.Send();
			Assert.True(fixture.Pump(() => Field(controller, "sendingStage").ToString() == "Undefined", 30));
			// Both values are boxed enums, so `Assert.Equal` compares them by value.
			Assert.Equal(tab, Field(Field(controller, "emailDetailsPane"), "currentTabValue"));
			Assert.Equal(Body, mail.HTMLBody);
			Assert.Equal(attachments, mail.AttachmentList.Select(a => a.DisplayName));
			Assert.Equal(SecureModeEnum.Secured, Bar(mail).CryptoMode);
			Assert.False(mail.Sent);
			// The text is read before `Discard`, which closes the window.
			var text = Bar(mail).Controls.Find("txtInfo", true)[0].Text;
			Discard(mail);
			return text;
		}

		/// <summary>The composed mail's window closed without the questions a secured draft asks.</summary>
		private void Discard(HostMailItem mail)
		{
			Bar(mail).CryptoMode = SecureModeEnum.Unprotected;
			mail.Close(OlInspectorClose.olDiscard);
		}

		/// <summary>
		/// The account is looked up by its address in the host session.
		/// </summary>
		private HostAccount Account(string address) => fixture.Session.Application.HostSession.FindAccount(address);

		private ScComposingSecurityBar Bar(HostMailItem mail) => (ScComposingSecurityBar)Field(fixture.ComposeController(mail), "securityBar");

		/// <summary>The content behind the link, as the addressee downloads it from alice's mail.</summary>
		private string Download(IRdClient client, StealthLink link)
		{
			// `result` stays null until the completion callback runs. The progress callback is
			// ignored.
			IResult<ICryptocontent> result = null;
			// `StartDownload` returns an immediate result, which must not be an error for the
			// download to start at all.
			Assert.False(client.StartDownload(link, (EmailAddress)AddInFixture.Alice, p => { }, r => result = r).IsError());
			Assert.True(fixture.Pump(() => result != null));
			Assert.False(result.IsError(), result.ToString());
			// Content comes either in memory or as a file on disk, and the bytes are turned into a
			// string either way.
			return (result.Value.Content ?? System.IO.File.ReadAllBytes(result.Value.FilePath)).EncodeString();
		}

		/// <summary>
		/// The type is looked up by its full name, so a missing type gives null and the following
		/// `GetMethod` call throws.
		/// </summary>
		private static Type AddInType(string name) => typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn." + name);

		/// <summary>
		/// A missing field makes `GetField` return null, so the `GetValue` call throws a
		/// NullReferenceException rather than a named error.
		/// </summary>
		private static object Field(object o, string name) => o.GetType().GetField(name, Members).GetValue(o);
	}
}
