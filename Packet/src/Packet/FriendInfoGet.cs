/*
 * Fetches friend records for one or more account ids. OnResponse stores nothing, so the friends
 * list is read from ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FriendInfoGet : Packet<FriendInfoGet.SendData, FriendInfoGet.ReceiveData>
    {
        /// <summary>
        /// A single id is wrapped in a one-element list, so the server always receives
        /// friendAccountIds as a list.
        /// </summary>
        public FriendInfoGet(string friendAcountId)
            : base(sendData: new SendData { friendAccountIds = new List<string> { friendAcountId } })
        { }

        public FriendInfoGet(List<string> friendAcountIds)
            : base(sendData: new SendData { friendAccountIds = friendAcountIds })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public List<string> friendAccountIds;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFriend> friends;
        }
    }
}
