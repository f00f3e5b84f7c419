/*
 * Drives the client API end to end through ClientManagerFixture. Each test opens its own manager
 * in a fresh temp folder, creates or registers clients, starts asynchronous operations, and waits
 * for their handlers with Run or WaitFor, which dispatch the manager's client events while
 * waiting. Account flows (register, login, restore, change password) are driven by callbacks that
 * answer each prompt by applying a result. The other tests cover upload, download, delivery
 * status, recall, user checks and service lookup, for both success and the error codes the service
 * returns. Each fixture is disposed at the end of its test, so no state carries over between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientTypes;
using Xunit;

namespace Tests.ClientAPI
{
	/// <summary>
	/// The client API as the add-in drives it: the client manager and its clients over the client core stand-in.
	/// </summary>
	public class ClientApiTests
	{
		[Fact]
		public void RegisterWithTheTextedCodeThenLogoutAndLogin()
		{
			using (var f = new ClientManagerFixture())
			{
				// Every state change is recorded because the approve-code state is passed through
				// during registration and is gone by the time Register completes.
				var states = new List<ClientStateEnum>();
				var client = f.Client("alice@example.com");
				client.StateChanged += (s, e) => states.Add(e.Value);
				// The code prompt answers with the code read from the service's texted file, and
				// the last prompt supplies the fixture password.
				var result = f.Run(done => client.Register((hint, apply, prev) => apply(f.ApproveCode("alice@example.com").CreateResult()),
					(apply, prev) => apply("unused".CreateResult()), apply => apply(ClientManagerFixture.Password.CreateResult()), done));

				Assert.False(result.IsError(), result?.ToString());
				Assert.Equal(ClientStateEnum.Connected, client.State);
				Assert.Equal(RegistrationStatusEnum.On, client.RegisterState);
				Assert.True(client.IsInternal);
				// csApproveCode shows up only in the recorded list, never in client.State after
				// completion.
				Assert.Contains(ClientStateEnum.csApproveCode, states);

				Assert.False(f.Run(done => client.Logout(done)).IsError());
				// Disconnected arrives as a state event, so events are dispatched until it is the
				// last state recorded.
				f.WaitFor(() => states.Last() == ClientStateEnum.Disconnected);

				// Login dequeues one password per prompt, and a single correct one is enough here.
				Assert.False(f.Login(client, ClientManagerFixture.Password).IsError());
				Assert.Equal(ClientStateEnum.Connected, client.State);
			}
		}

		[Fact]
		public void WrongCodeAndWrongPasswordsAreRefusedUntilTheAccountIsBlocked()
		{
			using (var f = new ClientManagerFixture())
			{
				var client = f.Client("bob@example.com");
				var prevs = new List<IResult>();
				// The first prompt gets a code that is sure to differ from the texted one:
				// "000000", or "111111" when the texted code is "000000". Later prompts send the
				// right code, so registration still succeeds.
				var result = f.Run(done => client.Register((hint, apply, prev) =>
					{
						// prev is the result of the previous attempt, so prevs[1] holds the
						// refusal of the wrong first code.
						prevs.Add(prev);
						var code = f.ApproveCode("bob@example.com");
						return apply((prevs.Count == 1 ? (code == "000000" ? "111111" : "000000") : code).CreateResult());
					},
					(apply, prev) => null, apply => apply(ClientManagerFixture.Password.CreateResult()), done));
				Assert.False(result.IsError(), result?.ToString());
				Assert.Equal("Err_BruteForceCheck", prevs[1].ErrorCode);
				f.Run(done => client.Logout(done));

				// Three wrong passwords end the login with a block, and the block error's second
				// argument is a DateTime later than now.
				var blocked = f.Login(client, "wrong1", "wrong2", "wrong3");
				Assert.Equal("Err_BruteForceCheck", blocked.ErrorCode);
				Assert.True(blocked.Arguments[1] is DateTime next && next > DateTime.Now);

				// The right password is refused too while the block holds.
				var refused = f.Login(client, ClientManagerFixture.Password);
				Assert.Equal("Err_BruteForceCheck", refused.ErrorCode);
				Assert.IsType<DateTime>(refused.Arguments[1]);
			}
		}

		[Fact]
		public void RestoreAndChangePassword()
		{
			using (var f = new ClientManagerFixture())
			{
				var client = f.Registered("alice@example.com");
				f.Run(done => client.Logout(done));

				// Restore answers the texted code, then sets a new password and leaves the client
				// connected.
				var restored = f.Run(done => client.Restore((hint, apply, prev) => apply(f.ApproveCode("alice@example.com").CreateResult()),
					apply => apply("restored1".CreateResult()), done));
				Assert.False(restored.IsError(), restored?.ToString());
				Assert.Equal(ClientStateEnum.Connected, client.State);

				// The first callback gives the old password and the second gives the new one.
				// After this change "restored1" is no longer current, so the next attempt is
				// refused.
				var changed = f.Run(done => client.ChangePassword((apply, prev) => apply("restored1".CreateResult()), apply => apply("changed1".CreateResult()), done));
				Assert.False(changed.IsError(), changed?.ToString());
				var wrongOld = f.Run(done => client.ChangePassword((apply, prev) => apply("restored1".CreateResult()), apply => apply("other1".CreateResult()), done));
				Assert.Equal("Err_BruteForceCheck", wrongOld.ErrorCode);

				f.Run(done => client.Logout(done));
				// Logging in with "changed1" shows that the first change took effect.
				Assert.False(f.Login(client, "changed1").IsError());
			}
		}

		[Fact]
		public void UploadedContentGoesToTheAddresseesOnly()
		{
			using (var f = new ClientManagerFixture())
			{
				var alice = f.Registered("alice@example.com");
				var bob = f.Registered("bob@example.com");
				var carol = f.Registered("carol@example.com");
				var body = new byte[] { 1, 2, 3, 4 };
				var file = Path.Combine(f.Dir, "attachment.bin");
				File.WriteAllBytes(file, new byte[] { 5, 6, 7 });

				// The body goes through the fixture with FullAccess and the file goes directly
				// with CanCopy, both to one internal and one external addressee.
				var bodyLink = f.Upload(alice, body, "bob@example.com", "dave@example.org");
				var fileLink = StealthLink.Empty;
				// fileLink is filled by the link callback, which runs before the completion
				// handler.
				var uploaded = f.Run(done => alice.StartUpload(file, new[] { (EmailAddress)"bob@example.com", (EmailAddress)"dave@example.org" }, RestrictionsEnum.CanCopy,
					(id, obtained) => fileLink = obtained.Value, null, (id, r) => done(r)));
				Assert.False(uploaded.IsError(), uploaded?.ToString());
				Assert.True(bodyLink.IsValid);
				// The link carries the sender's service id, which the manager parses out.
				Assert.Equal("example", f.Manager.ParseServiceId(bodyLink));

				var received = f.Download(bob, bodyLink, "alice@example.com");
				Assert.Equal(body, received.Value.Content);
				Assert.Equal(RestrictionsEnum.FullAccess, received.Value.Restrictions);
				var saved = Path.Combine(f.Dir, "saved.bin");
				// Given a file name, the download writes the content there and FilePath points at
				// it.
				var receivedFile = f.Download(bob, fileLink, "alice@example.com", saved);
				Assert.Equal(new byte[] { 5, 6, 7 }, File.ReadAllBytes(receivedFile.Value.FilePath));
				Assert.Equal(RestrictionsEnum.CanCopy, receivedFile.Value.Restrictions);

				// This user is registered but is not an addressee, so the service refuses the
				// download.
				Assert.Equal("FAIL_BY_SERVICE_HAS_NO_RIGHTS", f.Download(carol, bodyLink, "alice@example.com").ErrorCode);
				// An external address with no phone set is refused at upload time.
				var unknown = f.Run(done => alice.StartUpload(body, new[] { (EmailAddress)"eve@example.net" }, RestrictionsEnum.FullAccess, (id, l) => { }, null, (id, r) => done(r)));
				Assert.Equal("FAIL_BY_UNKNOWN_EXTERNAL_USER_IN_ADDRESSEE", unknown.ErrorCode);
			}
		}

		[Fact]
		public void ReadStatusReachesTheSenderInDeliveryInfos()
		{
			using (var f = new ClientManagerFixture())
			{
				var alice = f.Registered("alice@example.com");
				var bob = f.Registered("bob@example.com");
				var updates = new List<DeliveryInfo>();
				alice.DeliveryUpdate += (s, e) => updates.Add(e.SecondValue);
				var link = f.Upload(alice, new byte[] { 1 }, "bob@example.com", "carol@example.com");

				// The status is rseStored before the addressee downloads and rseActual after.
				Assert.Equal(ResourceStatusEnum.rseStored, f.Run<ResourceStatusInfo>(done => bob.GetResourceStatus(link, done)).Value.Status);
				f.Download(bob, link, "alice@example.com");
				Assert.Equal(ResourceStatusEnum.rseActual, f.Run<ResourceStatusInfo>(done => bob.GetResourceStatus(link, done)).Value.Status);
				// SetRead reaches the sender only as a DeliveryUpdate event, hence the wait.
				Assert.False(bob.SetRead(link).IsError());
				f.WaitFor(() => updates.Any(u => u.Status == DeliveryStatusEnum.Read));

				var infos = f.Run<DeliveryInfos>(done => alice.StartResourceInfoGet(link, done));
				Assert.Equal(DeliveryStatusEnum.Read, infos.Value.Items.Single(i => i.Address == (EmailAddress)"bob@example.com").Status);
				// An addressee who never downloaded stays at Sent.
				Assert.Equal(DeliveryStatusEnum.Sent, infos.Value.Items.Single(i => i.Address == (EmailAddress)"carol@example.com").Status);
				// Only the owner of a resource may query its delivery infos.
				Assert.Equal("FAIL_RESOURCE_OWNER_MISSMATCH", f.Run<DeliveryInfos>(done => bob.StartResourceInfoGet(link, done)).ErrorCode);
			}
		}

		[Fact]
		public void RecallNowOrLaterDestroysTheResourceAtItsAddressees()
		{
			using (var f = new ClientManagerFixture())
			{
				var alice = f.Registered("alice@example.com");
				var bob = f.Registered("bob@example.com");
				var destroyed = new List<StealthLink>();
				bob.ResourceDestroy += (s, e) => destroyed.Add(e.Value);
				var now = f.Upload(alice, new byte[] { 1 }, "bob@example.com");
				var later = f.Upload(alice, new byte[] { 2 }, "bob@example.com");

				// An immediate recall destroys the resource at the addressee, seen through
				// ResourceDestroy, and later downloads fail with Err_Recalled.
				var recalled = f.Run<DateTime>(done => alice.StartRecall(now, done));
				Assert.False(recalled.IsError(), recalled?.ToString());
				f.WaitFor(() => destroyed.Contains(now));
				Assert.Equal("Err_Recalled", f.Download(bob, now, "alice@example.com").ErrorCode);

				// A recall scheduled 300 ms ahead still lets the download succeed until the time
				// passes and the destroy event arrives.
				Assert.False(f.Run(done => alice.StartRecall(later, DateTime.Now.AddMilliseconds(300), done)).IsError());
				Assert.False(f.Download(bob, later, "alice@example.com").IsError());
				f.WaitFor(() => destroyed.Contains(later));
				Assert.Equal("Err_Recalled", f.Download(bob, later, "alice@example.com").ErrorCode);
			}
		}

		[Fact]
		public void ExternalUserNeedsAPhoneSetBySender()
		{
			using (var f = new ClientManagerFixture())
			{
				var alice = f.Registered("alice@example.com");

				// An external address needs a phone before it can be used. Setting one for an
				// internal address fails, and a number from an unsupported country is refused.
				Assert.Equal(UserCheckResultEnum.PhoneRequired, f.Run<UserCheckResultEnum>(done => alice.StartUserCheck((EmailAddress)"eve@example.net", done)).Value);
				Assert.Equal(UserSetResultEnum.FailSetInternalUser, f.Run<UserSetResultEnum>(done => alice.StartUserSet((EmailAddress)"bob@example.com", "+15550100009", done)).Value);
				Assert.Equal(UserSetResultEnum.CountryNotSupport, f.Run<UserSetResultEnum>(done => alice.StartUserSet((EmailAddress)"eve@example.net", "+99912345678", done)).Value);
				// DE with phone code 49 is among the supported countries, so this number is
				// accepted and the address then checks as external.
				Assert.Equal(UserSetResultEnum.Success, f.Run<UserSetResultEnum>(done => alice.StartUserSet((EmailAddress)"eve@example.net", "+49 151 1234567", done)).Value);

				Assert.Equal(UserCheckResultEnum.SuccessExternal, f.Run<UserCheckResultEnum>(done => alice.StartUserCheck((EmailAddress)"eve@example.net", done)).Value);
				Assert.Equal(UserCheckResultEnum.SuccessInternal, f.Run<UserCheckResultEnum>(done => alice.StartUserCheck((EmailAddress)"bob@example.com", done)).Value);
				Assert.Contains(alice.SupportedCountries, c => c.CountryCode == "DE" && c.PhoneCode == "49");
				Assert.True(f.Upload(alice, new byte[] { 1 }, "eve@example.net").IsValid);
			}
		}

		[Fact]
		public void RefreshServicesFindsTheServicesOfEachAddress()
		{
			using (var f = new ClientManagerFixture())
			{
				var emails = new[] { "alice@example.com", "dave@example.org", "nobody@example.net", "not-an-address" }.Select(e => (EmailAddress)e);
				// One entry is returned per input address, in input order, so the entries are read
				// by index.
				var services = f.Run<IServices>(done => f.Manager.RefreshServices(emails, done)).Value.Services.ToList();

				var alice = services[0].UserServices.Single();
				Assert.Equal("example", alice.ServiceId);
				Assert.True(alice.IsInternal);
				Assert.Equal("example.com", alice.UserServiceDomains.Single().Domain);
				Assert.Equal("partner", services[1].UserServices.Single().ServiceId);
				// An address whose domain has no service gets an empty list, and malformed text
				// gives NoThisUser.
				Assert.Empty(services[2].UserServices);
				Assert.Equal(GetUserServicesResultEnum.NoThisUser, services[3].Result);
			}
		}
	}
}
