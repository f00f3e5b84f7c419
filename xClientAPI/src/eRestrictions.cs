namespace xClientAPI
{
	/// <summary>
	/// Managed form of the native restrictions: a mask of eRestriction flags (copy 1, forward 2, reply 4).
	/// </summary>
	public class eRestrictions
	{
		public eRestrictions(int restrictions)
		{
			Restrictions = restrictions;
		}

		public int Restrictions { get; set; }

		public bool CanCopy()
		{
			return ((eRestriction)Restrictions & eRestriction.CAN_COPY) != 0;
		}

		public bool CanForward()
		{
			return ((eRestriction)Restrictions & eRestriction.CAN_FORWARD) != 0;
		}

		public bool CanReply()
		{
			return ((eRestriction)Restrictions & eRestriction.CAN_REPLY) != 0;
		}
	}
}
