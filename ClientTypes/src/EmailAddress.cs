using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ClientTypes
{
	/// <summary>
	/// An e-mail address compared without regard to case; null and empty text both give Empty.
	/// It converts to a string implicitly.
	/// </summary>
	[Serializable]
	public struct EmailAddress : IEquatable<EmailAddress>, IXmlSerializable
	{
		private static readonly Regex pattern = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

		public static readonly EmailAddress Empty = new EmailAddress(null);

		private string value;

		private EmailAddress(string value)
		{
			this.value = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		/// In default(EmailAddress) the field is null. Reading it as empty makes that value equal
		/// to Empty.
		/// </summary>
		public string Value { get { return value ?? string.Empty; } }
		public bool IsEmpty { get { return Value.Length == 0; } }
		public bool IsValid { get { return pattern.IsMatch(Value); } }

		/// <summary>
		/// The part after '@' in lower case; null for an address that has none.
		/// </summary>
		public string Domain
		{
			get
			{
				var at = Value.LastIndexOf('@');
				return at < 0 ? null : Value.Substring(at + 1).ToLowerInvariant();
			}
		}

		public bool Equals(EmailAddress other)
		{
			return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			// A plain string never equals an address here, even when its text is the same.
			return obj is EmailAddress other && Equals(other);
		}

		public override int GetHashCode()
		{
			// This uses the same case-insensitive comparer as Equals, so addresses that differ
			// only in case hash alike.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
		}

		public override string ToString()
		{
			return Value;
		}

		public static bool operator ==(EmailAddress left, EmailAddress right) { return left.Equals(right); }
		public static bool operator !=(EmailAddress left, EmailAddress right) { return !left.Equals(right); }

		public static explicit operator EmailAddress(string value) { return new EmailAddress(value); }
		public static implicit operator string(EmailAddress address) { return address.Value; }

		XmlSchema IXmlSerializable.GetSchema() { return null; }
		/// <summary>
		/// Reading goes through the constructor, so text read from XML is trimmed as well.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader) { this = new EmailAddress(reader.ReadElementContentAsString()); }
		void IXmlSerializable.WriteXml(XmlWriter writer) { writer.WriteString(Value); }
	}
}
