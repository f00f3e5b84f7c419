/*
 * Holds a program version of up to four numbers, storing -1 for each part not given, plus a flag
 * that tells a built value from default. Parse, the string constructor and ReadXml all share one
 * parser. ToString and WriteXml write the text form, so a value read back from XML compares equal
 * to the one written. Comparison checks the flag first, then the parts in order, and equality and
 * the operators all reuse it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ClientTypes
{
	/// <summary>
	/// A program version of up to four parts, as System.Version: a part of -1 is not given and
	/// sorts below any given one, and Empty (also the default value) sorts below every version.
	/// It is written to XML as its text, e.g. "1.5.2".
	/// </summary>
	[Serializable]
	public struct AppVersion : IComparable<AppVersion>, IEquatable<AppVersion>, IXmlSerializable
	{
		public static readonly AppVersion Empty = default(AppVersion);

		/// <summary>
		/// default(AppVersion) has this false, so it compares below new AppVersion(0,0,0,0) even
		/// though both hold zero parts.
		/// </summary>
		private readonly bool isSet;
		private readonly int major, minor, build, revision;

		public AppVersion(int major, int minor, int build, int revision)
		{
			isSet = true;
			this.major = major;
			this.minor = minor;
			this.build = build;
			this.revision = revision;
		}

		/// <summary>
		/// System.Version reports -1 for a Build or Revision not given, which lines up with this
		/// type's "not given".
		/// </summary>
		public AppVersion(Version version)
			: this(version.Major, version.Minor, version.Build, version.Revision)
		{
		}

		/// <summary>
		/// Blank text gives Empty; otherwise one to four dot-separated numbers.
		/// </summary>
		/// <exception cref="FormatException">The text is not a version.</exception>
		public AppVersion(string version)
		{
			this = Parse(version);
		}

		public bool IsEmpty { get { return !isSet; } }

		private static AppVersion Parse(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
			{
				return Empty;
			}
			var parts = version.Trim().Split('.');
			// Rejects more than four parts, or any part that is empty or not all digits: "1..2",
			// "1.-2" and "1. 2" all throw. A digit run too large for int throws OverflowException
			// from int.Parse.
			if (parts.Length > 4 || parts.Any(p => !p.All(char.IsDigit) || p.Length == 0))
			{
				throw new FormatException($"'{version}' is not a version");
			}
			// Pads the missing parts with -1: "1.5" gives 1, 5, -1, -1.
			var numbers = parts.Select(int.Parse).Concat(Enumerable.Repeat(-1, 4 - parts.Length)).ToArray();
			return new AppVersion(numbers[0], numbers[1], numbers[2], numbers[3]);
		}

		public int CompareTo(AppVersion other)
		{
			// false sorts before true, so Empty comes below any set version; e.g. 1.5 (build -1)
			// sorts below 1.5.0.
			var result = isSet.CompareTo(other.isSet);
			if (result == 0) result = major.CompareTo(other.major);
			if (result == 0) result = minor.CompareTo(other.minor);
			if (result == 0) result = build.CompareTo(other.build);
			if (result == 0) result = revision.CompareTo(other.revision);
			return result;
		}

		public bool Equals(AppVersion other) { return CompareTo(other) == 0; }
		public override bool Equals(object obj) { return obj is AppVersion other && Equals(other); }
		/// <summary>
		/// Empty hashes to 0, and equal values hash the same because Equals goes through CompareTo.
		/// </summary>
		public override int GetHashCode() { return isSet ? ((major * 397 ^ minor) * 397 ^ build) * 397 ^ revision : 0; }

		public override string ToString()
		{
			// Writes parts up to the first negative one: 1.5.-1.-1 gives "1.5", but (1,-1,3,0)
			// gives just "1".
			return isSet ? string.Join(".", new[] { major, minor, build, revision }.TakeWhile(p => p >= 0)) : string.Empty;
		}

		public static bool operator ==(AppVersion left, AppVersion right) { return left.CompareTo(right) == 0; }
		public static bool operator !=(AppVersion left, AppVersion right) { return left.CompareTo(right) != 0; }
		public static bool operator <(AppVersion left, AppVersion right) { return left.CompareTo(right) < 0; }
		public static bool operator >(AppVersion left, AppVersion right) { return left.CompareTo(right) > 0; }
		public static bool operator <=(AppVersion left, AppVersion right) { return left.CompareTo(right) <= 0; }
		public static bool operator >=(AppVersion left, AppVersion right) { return left.CompareTo(right) >= 0; }

		XmlSchema IXmlSerializable.GetSchema() { return null; }
		/// <summary>
		/// Replaces the whole value; an empty element reads back as Empty.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader) { this = Parse(reader.ReadElementContentAsString()); }
		void IXmlSerializable.WriteXml(XmlWriter writer) { writer.WriteString(ToString()); }
	}
}
