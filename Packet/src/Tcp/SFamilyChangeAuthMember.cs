/*
 * Passes FamilyManager the id of the member whose family authority changed, along with the new
 * authority type.
 */
namespace Tcp
{
	public class SFamilyChangeAuthMember : ServerPacket
	{
		public string changedMemberId;
		public CFamily.FamilyAuthType auth;

		public SFamilyChangeAuthMember()
		{
		}

		public override void OnReceive()
		{
			FamilyManager.OnReiceveChangeAuthMemberNoti(changedMemberId, auth);
		}
	}
}
