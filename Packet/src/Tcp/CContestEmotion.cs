/*
 * Client packet carrying the name of an emotion the player sends in a contest.
 */
namespace Tcp
{
	public class CContestEmotion : ClientPacket
	{
		public string name;

		public CContestEmotion(string name)
		{
			this.name = name;
		}
	}
}
