/*
 * Claims the VIP achievement reward for one level. On response it replaces the account's reward
 * map only when the server sends a non-empty one, and logs any returned rewards together with the
 * level taken from the request's own send data.
 */
using System.Collections.Generic;

namespace Packet
{
    public class VipAchieveRewardGet : Packet<VipAchieveRewardGet.SendData, VipAchieveRewardGet.ReceiveData>
    {
        public VipAchieveRewardGet(int vipLevel) : base(true, new SendData { vipLevel = vipLevel }, false, true) { }        
        
        protected override void OnResponse(ReceiveData data)
        {
            if (!data.vipAchieveRewardMap.IsNullOrEmpty())
            {
                GameData.Account.vipAchieveRewardMap = data.vipAchieveRewardMap;
            }
            // The send data attached to the response is read back as this packet's SendData to
            // recover the requested level; the as-cast yields null for any other type.
            var sendData = data.__sendData as SendData;
            if (!data.rewards.IsNullOrEmpty())
            {
                PhoneInterface.logProvider.LogVipAchieveRewardGet(sendData.vipLevel, data.rewards);
            }
        }        
        
        public class SendData : SendDataBase
        {
            public int vipLevel;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public Dictionary<int, bool> vipAchieveRewardMap;
            public List<CReward> rewards;
        }
    }
}
