/*
 * Relays an emotion name and the account id that sent it to ContestGameData's emotion handler.
 */
namespace Tcp
{
	public class SContestEmotion : ServerPacket
	{
        public string accountId;
        public string name;

        public SContestEmotion()
        {
        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnEmotionRecv(accountId, name);
        }
    }
}
