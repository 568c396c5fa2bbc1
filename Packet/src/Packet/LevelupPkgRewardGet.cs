/*
 * Claims the level-up package reward in one slot, replaces the account's package info with the
 * server's copy, and logs the rewards.
 */
namespace Packet
{
    public class LevelupPkgRewardGet : Packet<LevelupPkgRewardGet.SendData, LevelupPkgRewardGet.ReceiveData>
    {
        public LevelupPkgRewardGet(int slotIdx)
            : base(useBusyCursor: false, sendData: new SendData { slotIdx = slotIdx })
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.mLevelupPkgInfo = data.mLevelupPkgInfo;

            // Logged without a check, unlike the null-or-empty checks used before the other reward
            // logs.
            PhoneInterface.logProvider.LogLevelupPkgRewardGet(data.rewards);
        }

        public class SendData : SendDataBase
        {
            public int slotIdx;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public LevelupPkgInfo mLevelupPkgInfo;
            public System.Collections.Generic.List<CReward> rewards;
        }
    }
}
