/*
 * Searches accounts by name, sending the name exactly as passed. OnResponse stores nothing, so the
 * matching CFriend entries are read from ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FriendSearch : Packet<FriendSearch.SendData, FriendSearch.ReceiveData>
    {
        public FriendSearch(string _friendName) : base(false, new SendData { friendName = _friendName })
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public string friendName;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFriend> friends;
        }
    }
}
