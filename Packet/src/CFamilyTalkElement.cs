/// <summary>
/// A family chat message: its kind, text and sender id, stamped with the current JavaScript-ms time
/// when built with the three-argument constructor. IsMe compares the sender with the signed-in
/// account. CreateTalkListItem builds a chat row and adds the sender's member record and rank when
/// the family lookup finds one.
/// </summary>
public class CFamilyTalkElement
{
	public enum FamilyTalkElementType
	{
		Normal,
		Noti,
		JoinRequest,
		JoinRequestClear,
		ChangeAuth,
		Boast,
		Celebrate,
	}

	public FamilyTalkElementType type;
	public string msg;
	public string sender;
	public long time;		// JavaScript ms, like CMessengerTalkElem.time

	public CFamilyTalkElement() {}

	public CFamilyTalkElement(FamilyTalkElementType type, string msg, string sender)
	{
		this.type = type;
		this.msg = msg;
		this.sender = sender;
		this.time = Util.GetCurrentJavascriptTimestamp();
	}

	public bool IsMe()
	{
		return sender == GameData.Account.id;
	}

	public FamilyTalkListItemContext.DataPrototype CreateTalkListItem()
	{
		CFamilyMember member = FamilyManager.GetFamilyMemberById(sender);
		if (member == null)
		{
			return new FamilyTalkListItemContext.DataPrototype(this);
		}
		return new FamilyTalkListItemContext.DataPrototype(this, member, member.authType);
	}
}
