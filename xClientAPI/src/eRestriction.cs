/*
 * Bit flags for allowed actions, combined with |. CAN_NOTHING is 0 and CAN_ALL is 7.
 */
using System;

namespace xClientAPI
{
	[Flags]
	public enum eRestriction
	{
		CAN_NOTHING = 0,
		CAN_COPY = 1 << 0,
		CAN_FORWARD = 1 << 1,
		CAN_REPLY = 1 << 2,
		// --
		CAN_ALL = CAN_COPY | CAN_FORWARD | CAN_REPLY
}
}
