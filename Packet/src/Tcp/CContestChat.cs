/*
 * Client packet carrying one chat message string for the contest room.
 */
namespace Tcp
{
	public class CContestChat : ClientPacket
	{
		public string msg;
		public CContestChat(string msg)
		{
			this.msg = msg;
		}
	}
}
