/*
 * A read-only list of a user's services copied at construction. Get throws past Count.
 */
using System.Collections.Generic;

namespace xClientAPI
{
	public class eUserServices
	{
		private readonly List<eUserService> items;

		internal eUserServices(IEnumerable<eUserService> services)
		{
			items = new List<eUserService>(services);
		}
		public virtual ulong Count()
		{
			return (ulong)items.Count;
		}
		public virtual eUserService Get(uint index)
		{
			return items[(int)index];
		}
	}
}
