/*
 * A read-only list of delivery infos copied at construction. Get throws past Count.
 */
using System.Collections.Generic;

namespace xClientAPI
{
	public class eDeliveryInfos
	{
		private readonly List<eDeliveryInfo> items;

		internal eDeliveryInfos(IEnumerable<eDeliveryInfo> infos)
		{
			items = new List<eDeliveryInfo>(infos);
		}
		public virtual ulong Count()
		{
			return (ulong)items.Count;
		}
		public virtual eDeliveryInfo Get(uint index)
		{
			return items[(int)index];
		}
	}
}
