/*
 * Forwards the id of the member who left the family to FamilyManager.
 */
namespace Tcp
{
	public class SFamilyLeaveMember : ServerPacket
	{
		public string leaveMemberId;

		public SFamilyLeaveMember()
		{
		}

		public override void OnReceive()
		{
			FamilyManager.OnReiceveLeaveMemberNoti(leaveMemberId);
		}
	}
}
