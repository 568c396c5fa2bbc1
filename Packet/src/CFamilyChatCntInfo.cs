/// <summary>
/// Unread family chat state; lastMsgTime is comparable with CFamilyTalkElement.time, both in
/// JavaScript ms.
/// </summary>
public class CFamilyChatCntInfo
{
	public int cnt;				// family chat messages not read yet
	public long lastMsgTime;	// JavaScript ms of the last one
}
