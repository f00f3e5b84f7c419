using System;

namespace ClientTypes
{
	/// <summary>
	/// An account on a service: the pair names one client.
	/// </summary>
	public interface IClientKey
	{
		EmailAddress Account { get; }
		string ServiceId { get; }
	}

	/// <summary>
	/// Value form of a client key, for dictionaries. The account compares without case, and a
	/// null service id equals an empty one. It equals any IClientKey with the same pair, and sorts
	/// as ClientKeyExt.CompareTo orders (CommonExtensions.CalcHashCode sorts the clients' keys).
	/// </summary>
	public struct ClientKey : IClientKey, IEquatable<ClientKey>, IComparable
	{
		public ClientKey(EmailAddress account, string serviceId)
		{
			Account = account;
			ServiceId = serviceId ?? string.Empty;
		}

		public EmailAddress Account { get; }
		public string ServiceId { get; }

		public bool Equals(ClientKey other)
		{
			return Account == other.Account && string.Equals(ServiceId ?? string.Empty, other.ServiceId ?? string.Empty, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return obj is IClientKey other && Equals(other.GetKey());
		}

		public override int GetHashCode()
		{
			return Account.GetHashCode() * 31 + StringComparer.Ordinal.GetHashCode(ServiceId ?? string.Empty);
		}

		public override string ToString()
		{
			return $"{Account}:{ServiceId}";
		}

		public int CompareTo(object obj)
		{
			return ClientKeyExt.CompareTo(this, obj);
		}
	}

	public static class ClientKeyExt
	{
		public static IClientKey Create(EmailAddress account, string serviceId)
		{
			return new ClientKey(account, serviceId);
		}

		public static ClientKey GetKey(this IClientKey key)
		{
			return key is ClientKey clientKey ? clientKey : new ClientKey(key.Account, key.ServiceId);
		}

		/// <summary>
		/// No key, or a key without an account.
		/// </summary>
		public static bool CheckIsEmpty(this IClientKey key)
		{
			return key == null || key.Account.IsEmpty;
		}

		public static bool EqualTo(this IClientKey key, object obj)
		{
			return obj is IClientKey other && key.GetKey().Equals(other.GetKey());
		}

		/// <summary>
		/// Orders by account, then by service id; anything that is not a client key sorts first.
		/// </summary>
		public static int CompareTo(IClientKey key, object obj)
		{
			if (!(obj is IClientKey other))
			{
				return 1;
			}
			var left = key.GetKey();
			var right = other.GetKey();
			var result = StringComparer.OrdinalIgnoreCase.Compare(left.Account.Value, right.Account.Value);
			return result != 0 ? result : string.CompareOrdinal(left.ServiceId, right.ServiceId);
		}
	}

	/// <summary>
	/// A resource as one client sees it: equal when the client keys and the links are equal.
	/// </summary>
	public struct ResourceKey : IEquatable<ResourceKey>
	{
		public ResourceKey(IClientKey client, StealthLink link)
		{
			Client = client;
			Link = link;
		}

		public IClientKey Client { get; }
		public StealthLink Link { get; }

		private ClientKey Key { get { return Client?.GetKey() ?? default(ClientKey); } }

		public bool Equals(ResourceKey other)
		{
			return Key.Equals(other.Key) && Link == other.Link;
		}

		public override bool Equals(object obj)
		{
			return obj is ResourceKey other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode() * 31 + Link.GetHashCode();
		}

		public override string ToString()
		{
			return $"{Key}/{Link}";
		}

		public static bool operator ==(ResourceKey left, ResourceKey right) { return left.Equals(right); }
		public static bool operator !=(ResourceKey left, ResourceKey right) { return !left.Equals(right); }
	}
}
