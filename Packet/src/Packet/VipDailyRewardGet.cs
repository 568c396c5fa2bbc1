/*
 * Claims the daily VIP reward. On response the last-claim time is updated only when the server
 * supplies one, so a missing value keeps the stored time.
 */
using System;
using System.Collections.Generic;

namespace Packet
{
    public class VipDailyRewardGet : Packet<VipDailyRewardGet.SendData, VipDailyRewardGet.ReceiveData>
    {
        public VipDailyRewardGet() : base(true, new SendData(), false, true) { }        
        
        protected override void OnResponse(ReceiveData data)
        {
            if (data.lastVipDailyRewardDtm.HasValue)
            {
                GameData.Account.lastVipDailyRewardDtm = data.lastVipDailyRewardDtm;
            }            
            
            if (!data.rewards.IsNullOrEmpty())
            {
                // The send data carries no level, so the current GameData.VipLevel at response
                // time is logged, through the same logging call as achievement rewards.
                PhoneInterface.logProvider.LogVipAchieveRewardGet(GameData.VipLevel, data.rewards);
            }
        }        
        
        public class SendData : SendDataBase { }

        public class ReceiveData : ReceiveDataBase
        {
            public DateTime? lastVipDailyRewardDtm;
            public List<CReward> rewards;
        }
    }
}
