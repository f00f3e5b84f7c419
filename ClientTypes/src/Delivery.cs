using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientTypes
{
	/// <summary>
	/// One delivery event of a resource at one addressee.
	/// </summary>
	public class DeliveryInfo
	{
		public DeliveryInfo(string addressee, DeliveryStatusEnum status, DateTime date)
		{
			// The explicit cast trims the text, and a null addressee becomes an address equal to
			// EmailAddress.Empty.
			Address = (EmailAddress)addressee;
			Status = status;
			Date = date;
		}

		public EmailAddress Address { get; }
		public DeliveryStatusEnum Status { get; }
		public DateTime Date { get; }
		public string Device { get; set; }
		public string Location { get; set; }
		public AppTypeEnum AppType { get; set; }

		public override string ToString()
		{
			// The "u" pattern writes Date as it stands and appends a Z; it does not convert the
			// date to UTC.
			return $"{Address}:{Status}@{Date:u}, {AppType}, {Device}, {Location}";
		}
	}

	public class DeliveryInfos
	{
		public DeliveryInfos(IEnumerable<DeliveryInfo> items)
		{
			// ToList copies the items once, so later changes to the source sequence are not seen.
			Items = items.ToList();
		}

		public IEnumerable<DeliveryInfo> Items { get; }

		public override string ToString()
		{
			return string.Join("; ", Items);
		}
	}

	[Serializable]
	public class UserServiceDomain
	{
		public string Domain { get; set; }
		public string Description { get; set; }
		public bool IsPrefered { get; set; }
	}
}
