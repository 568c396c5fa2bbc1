using UnityEngine;
using UnityEngine.UI;

// A family member in the representative's manage list: raise or lower the member's rank, or expel the member.
// The server's SFamilyChangeAuthMember / SFamilyLeaveMember pushes then update the lists.
public class FamilyMemberListItemForManageContext : FamilyMemberListItemContext
{
	[SerializeField]
	Button _authUpBtn;
	[SerializeField]
	Button _authDownBtn;
	[SerializeField]
	Button _kickBtn;

	protected override void UpdateUI()
	{
		base.UpdateUI();
		var member = data.member;
		// The representative's row gets no raise or expel button, and only an elder can be
		// lowered.
		bool isRepresent = member.authType == CFamily.FamilyAuthType.represent;
		_authUpBtn.gameObject.SetActive(!isRepresent);
		_authDownBtn.gameObject.SetActive(member.authType == CFamily.FamilyAuthType.elder);
		_kickBtn.gameObject.SetActive(!isRepresent);
	}

	public void OnClickAuthUp()
	{
		ChangeAuth(true);
	}

	public void OnClickAuthDown()
	{
		ChangeAuth(false);
	}

	void ChangeAuth(bool up)
	{
		var member = data.member;
		// Nothing changes locally here; the row stays as it is until a push rebinds it.
		new Packet.FamilyMemberAuthChange(GameData.Account.fId, member.id, up).Send(null, null);
	}

	public void OnClickKick()
	{
		var member = data.member;
		// The member is captured when the box opens, and the expel is sent only after the player
		// confirms.
		UI.ShowMessageBox(ST.Get("familyMemberKick"), string.Format(ST.Get("formatFamilyMemberKickConfirm"), member.name), null, () =>
		{
			new Packet.FamilyMemberKick(GameData.Account.fId, member.id).Send(null, null);
		}, ST.Get("cancel"));
	}
}
