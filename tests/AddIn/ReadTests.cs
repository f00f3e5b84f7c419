using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Controls;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Outlook2016AddIn;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Utils;
using OutlookHost;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// Bob reads alice's secure mail in the reading pane, where the host shows the SMReadingPane form region and the
	/// region's EmailViewController downloads the content for its ScReadingSecurityBar and ScMailViewer.
	/// </summary>
	[Collection("AddIn")]
	public class ReadTests
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const string Body = "<html><body><p>the secret body</p></body></html>";
		private readonly AddInFixture fixture;

		public ReadTests(AddInFixture fixture) => this.fixture = fixture;

		[Fact]
		public void TheReadingPaneShowsTheBodyAndAttachmentsAndTheServiceRecordsTheRead()
		{
			fixture.Connected(AddInFixture.Bob);
			var received = fixture.SecureMail(AddInFixture.Bob, "read in the pane", Body, fixture.File("report.txt", "quarterly numbers"));
			var region = ReadingPane(received);
			var viewer = Field(region, "mailViewer");

			Assert.True(fixture.Pump(() => (string)Field(viewer, "bodyHtmlText") == Body));
			Assert.True(fixture.Pump(() => Attachments(viewer).SequenceEqual(new[] { "report.txt" })));
			// Open writes the attachment under its own name, not under the sender's path made safe.
			var report = ((ToolStrip)Field(viewer, "tlsAttachments")).Items.OfType<ScAttachmentItem>().Single().Tag;
			Assert.Equal("report.txt", typeof(RdResource).Assembly.GetType("Outlook2016AddIn.Utils.ResourceExt").GetMethod("GetFileName", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { report }));
			Assert.Equal(SecureMailStateEnum.smsInfo, Field(Field(region, "securityBar"), "secureMailState"));
			Assert.True(fixture.Pump(() => Deliveries(received).Any(d => d.Address == (EmailAddress)AddInFixture.Bob && d.Status == DeliveryStatusEnum.Read)));
			Close(region);
		}

		[Fact]
		public void AReplyFromTheViewerCarriesTheOriginalContent()
		{
			fixture.Connected(AddInFixture.Bob);
			var region = ReadingPane(fixture.SecureMail(AddInFixture.Bob, "reply to me", Body));
			var reply = Respond(region, "btnReply_Click");
			Assert.Equal("RE: reply to me", reply.Subject);
			Assert.Equal(AddInFixture.Alice, reply.To);
			Assert.Contains("<p>the secret body</p>", reply.HTMLBody);
			Close(region);
			Delivered(reply, AddInFixture.Alice);
		}

		/// <summary>A reply keeps the original whose body holds a placeholder without a style rule, and the placeholder.</summary>
		[Fact]
		public void AReplyKeepsAnOriginalWithAnUnstyledPlaceholder()
		{
			fixture.Connected(AddInFixture.Bob);
			var region = ReadingPane(fixture.SecureMail(AddInFixture.Bob, "unstyled placeholder", "<html><body><p>the secret body</p><div class=\"note\" id=\"n1\">x</div></body></html>"));
			var reply = Respond(region, "btnReply_Click");
			Assert.Contains("<p>the secret body</p>", reply.HTMLBody);
			Assert.Contains("<div class=\"note\" id=\"n1\">x</div>", reply.HTMLBody);
			Close(region);
			Delivered(reply, AddInFixture.Alice);
		}

		/// <summary>A forward gets the original's attachments again, in place of those of the mail that stands for it.</summary>
		[Fact]
		public void AForwardCarriesTheOriginalAttachments()
		{
			fixture.Connected(AddInFixture.Bob);
			var region = ReadingPane(fixture.SecureMail(AddInFixture.Bob, "forward me", Body, fixture.File("report.txt", "quarterly numbers"), fixture.File("notes.txt", "notes")));
			var forward = Respond(region, "btnForward_Click");
			Assert.Contains("<p>the secret body</p>", forward.HTMLBody);
			Assert.Equal(new[] { "quarterly numbers", "notes" }, forward.AttachmentList.Where(a => !a.IsHidden).Select(a => System.IO.File.ReadAllText(a.PathName)));
			Close(region);
			forward.To = AddInFixture.Alice;
			Delivered(forward, AddInFixture.Alice);
		}

		/// <summary>A copy of a secure mail to carol that reached bob: the service refuses him the content.</summary>
		[Fact]
		public void AnAccountThatIsNotAnAddresseeIsRefusedTheContent()
		{
			fixture.Connected(AddInFixture.Bob);
			var toCarol = fixture.SecureMail(AddInFixture.Carol, "not for bob", Body);
			var copy = (HostMailItem)typeof(HostMailItem).GetMethod("Copy", Members).Invoke(toCarol, null);
			typeof(HostFolder).GetMethod("Add", Members).Invoke(fixture.Session.Application.HostSession.FindAccount(AddInFixture.Bob).Inbox, new object[] { copy });
			var region = ReadingPane(copy);
			var bar = (Control)Field(region, "securityBar");

			Assert.True(fixture.Pump(() => bar.Controls.Find("txtDescription", true)[0].Text == "This secured content is not addressed to you."));
			Assert.Null(Field(Field(region, "mailViewer"), "bodyHtmlText"));
			Assert.Contains(Deliveries(toCarol), d => d.Address == (EmailAddress)AddInFixture.Bob && d.Status == DeliveryStatusEnum.RequestDenied);
			Close(region);
		}

		/// <summary>The round sender icon in the viewer's header is filled opaque, whatever the hash of the sender's name.</summary>
		[Fact]
		public void TheSendersIconInTheHeaderIsOpaque()
		{
			fixture.Connected(AddInFixture.Bob);
			var region = ReadingPane(fixture.SecureMail(AddInFixture.Bob, "sender icon", Body));
			var icon = (PictureBox)Field(Field(Field(region, "mailViewer"), "mailHeader"), "imgSender");
			Assert.True(fixture.Pump(() => icon.Image != null));
			var image = (System.Drawing.Bitmap)icon.Image;
			// Inside the circle, above the initials in its middle.
			Assert.Equal(255, image.GetPixel(image.Width / 2, image.Height / 6).A);
			Close(region);
		}

		/// <summary>The sender reads his own secure mail in Sent Items with copy and print, which restrictions take only from recipients.</summary>
		[Fact]
		public void TheSenderMayCopyAndPrintHisOwnSecureMail()
		{
			fixture.SecureMail(AddInFixture.Bob, "sender copies", Body);
			var sent = fixture.Session.Application.HostSession.FindAccount(AddInFixture.Alice).GetFolder(OlDefaultFolders.olFolderSentMail).Items.Single(m => m.Subject == "sender copies");
			var region = ReadingPane(sent);
			var viewer = Field(region, "mailViewer");
			Assert.True(fixture.Pump(() => (string)Field(viewer, "bodyHtmlText") == Body));
			Assert.True((bool)viewer.GetType().GetProperty("AllowCopyAndPrint").GetValue(viewer));
			Close(region);
		}

		/// <summary>The mail selected in bob's explorer, and the form region the host shows for it in the reading pane.</summary>
		private FormRegionBase ReadingPane(HostMailItem item)
		{
			var explorer = fixture.Session.Explorer;
			explorer.CurrentFolder = item.Folder;
			explorer.Select(new[] { item });
			return fixture.Session.Application.FormRegions.Show(item, explorer).Single();
		}

		/// <summary>
		/// The viewer's header button, once the content is shown: the new mail in its compose inspector, once its controller
		/// has spliced the original in and turned Secured.
		/// </summary>
		private HostMailItem Respond(FormRegionBase region, string button)
		{
			var viewer = Field(region, "mailViewer");
			Assert.True(fixture.Pump(() => Field(viewer, "bodyHtmlText") != null && !Equals(Field(viewer, "isAttachmentChanged"), true)));
			var header = Field(viewer, "mailHeader");
			header.GetType().GetMethod(button, Members).Invoke(header, new object[] { null, EventArgs.Empty });
			var response = ((HostInspector)fixture.Session.Application.HostInspectors.LastOrDefault()).Item;
			Assert.True(fixture.Pump(() => ((ScComposingSecurityBar)Field(fixture.ComposeController(response), "securityBar")).CryptoMode == SecureModeEnum.Secured));
			return response;
		}

		private void Delivered(HostMailItem mail, string to)
		{
			mail.Send();
			var inbox = fixture.Session.Application.HostSession.FindAccount(to).Inbox;
			Assert.True(fixture.Pump(() => inbox.Items.Any(m => m.Subject == mail.Subject)));
		}

		private void Close(FormRegionBase region) => fixture.Session.Application.FormRegions.Close(new[] { region });

		private static string[] Attachments(object viewer) =>
			((ToolStrip)Field(viewer, "tlsAttachments")).Items.OfType<ScAttachmentItem>().Select(i => i.AttachmentName).ToArray();

		/// <summary>What the service tells alice, the sender, about the deliveries of the mail's content.</summary>
		private System.Collections.Generic.IEnumerable<DeliveryInfo> Deliveries(HostMailItem mail)
		{
			var link = new object[] { mail, null };
			typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn.Helpers.OutlookHelper").GetMethod("GetStealthLink", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, link);
			IResult<DeliveryInfos> result = null;
			fixture.Client(AddInFixture.Alice).StartResourceInfoGet((StealthLink)link[1], r => result = r);
			Assert.True(fixture.Pump(() => result != null));
			return result.Value.Items;
		}

		private static object Field(object o, string name)
		{
			for (var type = o.GetType(); type != null; type = type.BaseType)
				if (type.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo field)
					return field.GetValue(o);
			throw new MissingFieldException(o.GetType().Name, name);
		}
	}
}
