using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Controls;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Outlook2016AddIn;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using OutlookHost;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>
	/// Jobs 10-11 on mails alice sent bob: the sender's view of the mail in her Sent Items (the explorer's reading pane, whose
	/// EmailViewController opens the details pane with its Tracking and Recall tabs), and bob's view of it in a read inspector.
	/// </summary>
	[Collection("AddIn")]
	public class RecallTrackingTests
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private const string Body = "<html><body><p>the secret body</p></body></html>";
		private readonly AddInFixture fixture;

		public RecallTrackingTests(AddInFixture fixture) => this.fixture = fixture;

		[Fact]
		public void AReadByTheRecipientShowsAsReadOnTheSendersTrackingTab()
		{
			var received = Send("tracked mail");
			var sender = SenderView("tracked mail");
			// The tab as it is shown now (the pane may be built again while the view settles).
			IEnumerable<global::ControlsLibrary.Info> bodyInfos() =>
				((SwpTrackingControl)Field(Tab<StbTracking>(sender, EmailDetailsEnum.edeTracking), "trackingControl")).DeliveryInfos
					.Where(d => d.Type == global::ClientTypes.ResourceTypeEnum.Email).SelectMany(d => d.Infos);
			Assert.DoesNotContain(bodyInfos(), i => i.Status == DeliveryStatusEnum.Read);

			var recipient = RecipientView(received);
			Assert.True(fixture.Pump(() => bodyInfos().Any(i => i.Account == (EmailAddress)AddInFixture.Bob && i.Status == DeliveryStatusEnum.Read), 20));
			Close(recipient, received);
			Close(sender, null);
		}

		[Fact]
		public void ARecalledMailIsRefusedToTheRecipientWhoseViewTurnsRecalled()
		{
			var received = Send("recalled mail");
			var recipient = RecipientView(received);
			var sender = SenderView("recalled mail");
			// The button as it is shown now (the pane may be built again while the view settles).
			void recall(DialogResult answer)
			{
				Answer(answer);
				((Button)Tab<StbRecall>(sender, EmailDetailsEnum.edeRecall).Controls.Find("btnRecall", true).Single()).PerformClick();
			}

			recall(DialogResult.Cancel);
			Assert.False(Download(received).IsError());
			recall(DialogResult.OK);
			var bar = ((Control)Field(recipient.Single(), "securityBar")).Controls.Find("txtDescription", true)[0];
			Assert.True(fixture.Pump(() => bar.Text == "The secured content was recalled.", 20), bar.Text);
			Assert.Equal(SecureMailStateEnum.smsRecalled, State(received));
			Assert.True(Download(received).IsError());
			Close(recipient, received);
			Close(sender, null);
		}

		[Fact]
		public void AScheduledRecallShowsOnTheSendersViewAndFiresAtItsTimeAndALaterOpenShowsTheRecall()
		{
			var received = Send("scheduled mail");
			var link = Link(received);
			var alice = fixture.Connected(AddInFixture.Alice);
			var at = DateTime.Now.AddSeconds(5);
			// As UploadContentManager schedules each link of a mail composed with a recall time.
			typeof(ThisAddIn).GetMethod("StartRecall", Members, null, new[] { typeof(ResourceKey), typeof(DateTime), typeof(OperationResultHandler) }, null)
				.Invoke(fixture.AddIn, new object[] { new ResourceKey(alice, link), at, null });
			Assert.False(Download(received).IsError());
			var sender = SenderView("scheduled mail");
			var recall = Tab<StbRecall>(sender, EmailDetailsEnum.edeRecall);
			Assert.Contains(at.ToString(), recall.Controls.Find("lblState", true).Single().Text);

			Assert.True(fixture.Pump(() => Download(received).IsError(), 20));
			Close(sender, null);
			// bob opens it only now: the service's refusal reads as the recall.
			received.Display();
			var recipient = fixture.Session.Application.FormRegions.Show(received, received.Inspector);
			var bar = ((Control)Field(recipient.Single(), "securityBar")).Controls.Find("txtDescription", true)[0];
			Assert.True(fixture.Pump(() => bar.Text == "The secured content was recalled.", 20), bar.Text);
			Close(recipient, received);
		}

		[Fact]
		public void ARecallDueInLessThanFiveMinutesShowsItsOwnTimeOnTheSendersScheduleTab()
		{
			var received = Send("soon recalled mail");
			var alice = fixture.Connected(AddInFixture.Alice);
			var at = DateTime.Now.AddMinutes(2);
			typeof(ThisAddIn).GetMethod("StartRecall", Members, null, new[] { typeof(ResourceKey), typeof(DateTime), typeof(OperationResultHandler) }, null)
				.Invoke(fixture.AddIn, new object[] { new ResourceKey(alice, Link(received)), at, null });
			var sender = SenderView("soon recalled mail");
			typeof(SpEmailDetails).GetMethod("ShowTab", Members).Invoke(Details(sender), new object[] { EmailDetailsEnum.edeScheduledRecall });
			var schedule = Details(sender).Controls.Find("pnlScheduleRecall", true).OfType<StbScheduleRecall>().Single();
			Assert.Equal(at.ToString(), ((DateTimePicker)Field(schedule, "dtpTime")).Value.ToString());
			Assert.Equal(at.ToString(), ((DateTimePicker)Field(schedule, "dtpDate")).Value.ToString());
			Close(sender, null);
		}

		/// <summary>A secure mail from alice to bob with one attachment; the copy in bob's Inbox.</summary>
		private HostMailItem Send(string subject)
		{
			fixture.Connected(AddInFixture.Bob);
			return fixture.SecureMail(AddInFixture.Bob, subject, Body, fixture.File("report.txt", "quarterly numbers"));
		}

		/// <summary>alice's Sent Items copy selected in the explorer and shown in its reading pane, once its details pane is open.</summary>
		private List<FormRegionBase> SenderView(string subject)
		{
			var sent = fixture.Session.Application.HostSession.FindAccount(AddInFixture.Alice).GetFolder(OlDefaultFolders.olFolderSentMail);
			var item = sent.Items.Single(m => m.Subject == subject);
			var explorer = fixture.Session.Explorer;
			explorer.CurrentFolder = sent;
			explorer.Select(new[] { item });
			var regions = fixture.Session.Application.FormRegions.Show(item, explorer);
			Assert.True(fixture.Pump(() => Details(regions)?.Visible == true, 20));
			return regions;
		}

		/// <summary>bob's read inspector of the mail, once its content is downloaded.</summary>
		private List<FormRegionBase> RecipientView(HostMailItem received)
		{
			received.Display();
			var regions = fixture.Session.Application.FormRegions.Show(received, received.Inspector);
			Assert.True(fixture.Pump(() => State(received) == SecureMailStateEnum.smsInfo, 20));
			return regions;
		}

		private void Close(List<FormRegionBase> regions, HostMailItem inspected)
		{
			fixture.Session.Application.FormRegions.Close(regions);
			inspected?.Inspector.Close(OlInspectorClose.olDiscard);
		}

		/// <summary>The details pane that the view's EmailViewController opened.</summary>
		private static SpEmailDetails Details(List<FormRegionBase> view) => (SpEmailDetails)Field(Field(view.Single(), "mailViewController"), "detailsPane");

		private static T Tab<T>(List<FormRegionBase> view, EmailDetailsEnum tab) where T : Control
		{
			typeof(SpEmailDetails).GetMethod("ShowTab", Members).Invoke(Details(view), new object[] { tab });
			return Details(view).Controls.Find(tab.ToString().Replace("ede", "pnl"), true).OfType<T>().Single();
		}

		private SecureMailStateEnum State(HostMailItem item) =>
			(SecureMailStateEnum)typeof(ThisAddIn).GetMethod("GetMailSecureState", Members).Invoke(fixture.AddIn, new object[] { item, null });

		private static StealthLink Link(HostMailItem item)
		{
			var args = new object[] { item, null };
			typeof(ThisAddIn).Assembly.GetType("Outlook2016AddIn.Helpers.OutlookHelper").GetMethod("GetStealthLink", Members).Invoke(null, args);
			return (StealthLink)args[1];
		}

		/// <summary>bob's download of the mail's content from the service.</summary>
		private IResult Download(HostMailItem received)
		{
			IResult<ICryptocontent> result = null;
			Assert.False(fixture.Client(AddInFixture.Bob).StartDownload(Link(received), (EmailAddress)AddInFixture.Alice, p => { }, r => result = r).IsError());
			Assert.True(fixture.Pump(() => result != null));
			return result;
		}

		/// <summary>The next message box (the recall's question) is answered once it shows.</summary>
		private static void Answer(DialogResult answer)
		{
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var box = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (box == null)
					return;
				timer.Dispose();
				box.DialogResult = answer;
			};
			timer.Start();
		}

		private static object Field(object o, string name) => o.GetType().GetField(name, Members).GetValue(o);
	}
}
