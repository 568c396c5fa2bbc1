/*
 * Fetches the account's family again by its id, stores the family and member map, then raises the
 * new-message notification.
 */
namespace Tcp
{
	public class SFamilyBoastReach : ServerPacket {

		public SFamilyBoastReach()
		{
		}

		public override void OnReceive()
		{
			new Packet.FamilyInfoGet(GameData.Account.fId)
                .Send(d =>
			{
				FamilyManager.SetMyFamilyInfo(d.family, d.memberMap);
				FamilyManager.OnRecieveNewMsgNoti();
			}, null);
		}
	}
}
