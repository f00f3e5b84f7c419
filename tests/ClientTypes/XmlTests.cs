/*
 * Checks the XML helpers on a class holding the custom value types: a list round-trips with its
 * values intact, and XmlDeserializeAsList renames old elements through a map before reading.
 */
using System.Collections.Generic;
using ClientTypes;
using Xunit;

namespace Tests.ClientTypes
{
	public class XmlTests
	{
		public class Saved
		{
			public EmailAddress Account { get; set; }
			public string ServiceId { get; set; }
			public AppVersion VersionRequired { get; set; }
			public StealthLink Link { get; set; }
		}

		[Fact]
		public void ValuesSurviveARoundTrip()
		{
			var saved = new List<Saved> { new Saved { Account = (EmailAddress)"john@example.com", ServiceId = "svc", VersionRequired = new AppVersion("1.5.2"), Link = (StealthLink)"svc/1" } };

			var loaded = saved.XmlSerialize().XmlDeserialize<List<Saved>>();

			Assert.Equal(saved[0].Account, loaded[0].Account);
			Assert.Equal(saved[0].VersionRequired, loaded[0].VersionRequired);
			Assert.Equal(saved[0].Link, loaded[0].Link);
		}

		[Fact]
		public void OldElementNamesAreReadUnderTheirNewNames()
		{
			// Company is an old name that the map turns into ServiceId, and an empty
			// VersionRequired reads as an empty version.
			var xml = "<ArrayOfSaved><Saved><Account>john@example.com</Account><Company>svc</Company><VersionRequired /></Saved></ArrayOfSaved>";

			var loaded = xml.XmlDeserializeAsList<Saved>(new Dictionary<string, string> { { "Company", "ServiceId" } });

			Assert.Equal("svc", loaded[0].ServiceId);
			Assert.True(loaded[0].VersionRequired.IsEmpty);
			// Truncated XML yields null instead of throwing.
			Assert.Null("<ArrayOfSaved><Saved>".XmlDeserializeAsList<Saved>(null));
		}
	}
}
