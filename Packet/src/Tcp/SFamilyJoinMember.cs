/*
 * Forwards a new family member's summary record and detail record to FamilyManager's join
 * notification.
 */
namespace Tcp
{
	public class SFamilyJoinMember : ServerPacket
	{
		public CFamily.Member newMember;
		public CFamilyMember detailInfo;

		public SFamilyJoinMember()
		{
		}

		public override void OnReceive()
		{
			FamilyManager.OnReiceveJoinMemberNoti(newMember, detailInfo);
		}
	}
}
