/*
 * Request that reports a finished tutorial together with its rewards. The constructor records the
 * tutorial as completed in local account data right away, before any server reply, and skips this
 * when it is already recorded. When the response carries rewards, a reward panel is shown.
 */
using System.Collections.Generic;

namespace Packet
{
    public class TutorialDone : Packet<TutorialDone.SendData, TutorialDone.ReceiveData>
    {
        public TutorialDone(string tId, List<CReward> rewards) : base(false, new SendData { tId = tId, rewards = rewards }, false, false) {
            if (!GameData.Account.CheckTutorialDone(tId))
            {
                GameData.Account.AddCompletedTutorial(tId);
            }
        }        
        
        protected override void OnResponse(ReceiveData data)
        {
            if (!data.rewards.IsNullOrEmpty())
            {
                UI.Appear<SimpleRewardGetPanel>(p => p.Init(data.rewards, RewardFromType.Tutorial, true), null, null, true);
            }
        }        
        
        public class SendData : SendDataBase
        {
            public string tId;
            public List<CReward> rewards;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
        }
    }
}
