using System.Collections.Generic;

namespace xClientAPI
{
	/// <summary>
	/// The countries a service sends approve codes to: country code and phone code of each.
	/// </summary>
	public class eCountryPhoneCodes
	{
		private readonly List<KeyValuePair<string, string>> items;

		internal eCountryPhoneCodes(IEnumerable<KeyValuePair<string, string>> countries)
		{
			items = new List<KeyValuePair<string, string>>(countries);
		}
		public virtual ulong Count()
		{
			return (ulong)items.Count;
		}
		public virtual string CountryCode(uint index)
		{
			return items[(int)index].Key;
		}
		public virtual string PhoneCode(uint index)
		{
			return items[(int)index].Value;
		}
	}
}
