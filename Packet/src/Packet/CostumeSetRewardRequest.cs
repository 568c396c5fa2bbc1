/*
 * Requests the reward for a costume set by its id.
 */
using System.Collections.Generic;

namespace Packet {
    public class CostumeSetRewardRequest : Packet<CostumeSetRewardRequest.SendData, CostumeSetRewardRequest.ReceiveData> {
        public CostumeSetRewardRequest(string setId) : base(true, new SendData() { setId = setId }, false, true)
        {
            // The set id is recorded locally at construction, before any reply, so the list
            // changes even if the packet is never sent or no reply comes.
            GameData.Character.getSetRewardList.Add(setId);
        }
        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string setId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
        }
    }
}
