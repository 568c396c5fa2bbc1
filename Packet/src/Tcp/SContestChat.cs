/*
 * Server packet that relays a contest chat message and its sender's account id to ContestGameData.
 */
namespace Tcp
{
	public class SContestChat : ServerPacket
	{
        public string accountId;
        public string msg;

        public SContestChat()
        {
        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnChatRecv(accountId, msg);
        }
    }
}
