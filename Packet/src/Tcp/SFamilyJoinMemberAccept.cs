/*
 * Tells FamilyManager, by family id, which family accepted the join.
 */
namespace Tcp
{
	public class SFamilyJoinMemberAccept : ServerPacket
	{
		public string familyId;

		public SFamilyJoinMemberAccept()
		{
		}

		public override void OnReceive()
		{
			FamilyManager.OnReiceveJoinMemberAccept(familyId);
		}
	}
}
