/*
 * Pins down the value types the client API passes around: EmailAddress validity, domain and
 * case-insensitive equality; StealthLink validity and case-sensitive round trip; AppVersion
 * parsing and ordering; and equality of client keys held by different IClientKey types.
 */
using System;
using System.Collections.Generic;
using ClientTypes;
using Xunit;

namespace Tests.ClientTypes
{
	public class EmailAddressTests
	{
		/// <summary>
		/// A valid address needs a local part, exactly one @, a dotted domain and no spaces, so a
		/// bare host such as localhost fails.
		/// </summary>
		[Theory]
		[InlineData("john.doe@mail.example.com", true)]
		[InlineData("john.doe", false)]
		[InlineData("john@localhost", false)]
		[InlineData("john doe@example.com", false)]
		[InlineData("john@@example.com", false)]
		[InlineData("", false)]
		public void Validity(string text, bool isValid)
		{
			Assert.Equal(isValid, ((EmailAddress)text).IsValid);
		}

		[Fact]
		public void DomainIsThePartAfterTheAtInLowerCase()
		{
			Assert.Equal("example.com", ((EmailAddress)"John@Example.COM").Domain);
			// Without an @ there is no domain, so Domain is null.
			Assert.Null(((EmailAddress)"john").Domain);
		}

		[Fact]
		public void EqualityIgnoresCaseAndServesAsKey()
		{
			var clients = new Dictionary<EmailAddress, int> { { (EmailAddress)"John@Example.com", 1 } };

			Assert.True((EmailAddress)"john@example.com" == (EmailAddress)"JOHN@EXAMPLE.COM");
			// Keys are trimmed and compared without case, so this padded, differently cased text
			// finds the entry.
			Assert.True(clients.ContainsKey((EmailAddress)" john@EXAMPLE.com "));
			Assert.NotEqual((EmailAddress)"jane@example.com", (EmailAddress)"john@example.com");
			// Null text and default both equal Empty.
			Assert.Equal(EmailAddress.Empty, (EmailAddress)(string)null);
			Assert.Equal(EmailAddress.Empty, default(EmailAddress));
		}
	}

	public class StealthLinkTests
	{
		/// <summary>
		/// A link is a non-empty service part, a slash, then a non-empty id with no spaces. Hyphens
		/// and underscores are allowed in the id, and a pipe-prefixed form is invalid.
		/// </summary>
		[Theory]
		[InlineData("mail.example.com/4f2a-11_b", true)]
		[InlineData("4f2a11b", false)]
		[InlineData("/4f2a11b", false)]
		[InlineData("mail.example.com/", false)]
		[InlineData("mail example/4f2a11b", false)]
		[InlineData("12|3|mail.example.com/4f2a11b", false)]
		[InlineData("", false)]
		public void Validity(string text, bool isValid)
		{
			Assert.Equal(isValid, ((StealthLink)text).IsValid);
		}

		[Fact]
		public void LongerThanTheCoreTakesIsInvalid()
		{
			// "svc/" plus 1021 characters is 1025 characters, which is over the allowed length.
			Assert.False(((StealthLink)("svc/" + new string('a', 1021))).IsValid);
		}

		[Fact]
		public void ParsesBackToTheSameLinkAndComparesCaseSensitively()
		{
			var link = (StealthLink)"svc/AbC";
			string text = link;

			Assert.Equal(link, (StealthLink)text);
			// Unlike EmailAddress, links differ by case.
			Assert.True(link != (StealthLink)"svc/abc");
			Assert.True(StealthLink.Empty.IsEmpty && !link.IsEmpty);
		}
	}

	public class AppVersionTests
	{
		[Fact]
		public void ParsesOneToFourParts()
		{
			// Missing parts are stored as -1, and blank text gives an empty version. A non-numeric
			// part or a fifth part throws FormatException.
			Assert.Equal(new AppVersion(1, 5, -1, -1), new AppVersion("1.5"));
			Assert.True(new AppVersion(" ").IsEmpty);
			Assert.Throws<FormatException>(() => new AppVersion("1.x"));
			Assert.Throws<FormatException>(() => new AppVersion("1.2.3.4.5"));
		}

		[Fact]
		public void OrdersByPartsWithMissingPartsAndEmptyFirst()
		{
			// A missing part (-1) sorts before 0, so 1.5 < 1.5.0, and parts compare as numbers, so
			// 9 < 10.
			Assert.True(new AppVersion("1.5") < new AppVersion("1.5.0"));
			Assert.True(new AppVersion("1.9.9") < new AppVersion("1.10"));
			Assert.True(AppVersion.Empty < new AppVersion("0.0"));
			Assert.True(new AppVersion("2.0") >= AppVersion.Empty);
			Assert.False(AppVersion.Empty > new AppVersion("1.0"));
		}
	}

	public class ClientKeyTests
	{
		private class AccountInfo : IClientKey
		{
			public EmailAddress Account { get; set; }
			public string ServiceId { get; set; }
		}

		[Fact]
		public void KeysOfOneAccountAreEqualWhateverHoldsThem()
		{
			// A null ServiceId matches an empty one, and the account case differs, yet the keys
			// are equal. A different service id makes them unequal.
			var account = new AccountInfo { Account = (EmailAddress)"John@example.com", ServiceId = null };
			var key = ClientKeyExt.Create((EmailAddress)"john@example.com", "").GetKey();
			var clients = new Dictionary<ClientKey, int> { { key, 1 } };

			Assert.True(clients.ContainsKey(account.GetKey()));
			Assert.True(account.EqualTo(key) && key.Equals(account));
			Assert.Equal(0, ClientKeyExt.CompareTo(account, key));
			Assert.False(account.EqualTo(ClientKeyExt.Create(account.Account, "other")));
			Assert.Equal(new ResourceKey(account, (StealthLink)"svc/1"), new ResourceKey(key, (StealthLink)"svc/1"));
			Assert.NotEqual(new ResourceKey(account, (StealthLink)"svc/1"), new ResourceKey(account, (StealthLink)"svc/2"));
		}
	}
}
