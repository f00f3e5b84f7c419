using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ClientTypes
{
	/// <summary>
	/// The link a secure message carries instead of its content: "&lt;service id&gt;/&lt;resource id&gt;",
	/// the service id of 1 to 100 letters, digits, '.', '-' or '_', the resource id of letters,
	/// digits, '-' or '_', at most 1024 characters in all. Links compare case-sensitively.
	/// It converts to a string implicitly, so it can be handed on where the core takes a string.
	/// </summary>
	[Serializable]
	public struct StealthLink : IEquatable<StealthLink>, IXmlSerializable
	{
		private const int LINK_SIZE_MAX = 1024;
		private static readonly Regex pattern = new Regex(@"^[A-Za-z0-9._-]{1,100}/[A-Za-z0-9_-]+$");

		public static readonly StealthLink Empty = new StealthLink(null);

		private string link;

		private StealthLink(string link)
		{
			this.link = link?.Trim() ?? string.Empty;
		}

		private string Link { get { return link ?? string.Empty; } }
		public bool IsEmpty { get { return Link.Length == 0; } }
		public bool IsValid { get { return Link.Length <= LINK_SIZE_MAX && pattern.IsMatch(Link); } }

		public bool Equals(StealthLink other)
		{
			return string.Equals(Link, other.Link, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return obj is StealthLink other && Equals(other);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Link);
		}

		public override string ToString()
		{
			return Link;
		}

		public static bool operator ==(StealthLink left, StealthLink right) { return left.Equals(right); }
		public static bool operator !=(StealthLink left, StealthLink right) { return !left.Equals(right); }

		public static implicit operator StealthLink(string link) { return new StealthLink(link); }
		public static implicit operator string(StealthLink link) { return link.Link; }

		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader reader) { this = new StealthLink(reader.ReadElementContentAsString()); }
		void IXmlSerializable.WriteXml(XmlWriter writer) { writer.WriteString(Link); }
	}
}
