/*
 * Notice with no payload that triggers FamilyManager's handling of a new family message.
 */
namespace Tcp
{
	public class SFamilyMsgReach : ServerPacket
	{
		public SFamilyMsgReach()
		{
		}

		public override void OnReceive()
		{
			FamilyManager.OnRecieveNewMsgNoti();
		}
	}
}
