/*
 * Asks for recommended friends with an empty request; the returned CFriend list stays in
 * ReceiveData because OnResponse keeps nothing.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FriendRecommendGet : Packet<FriendRecommendGet.SendData, FriendRecommendGet.ReceiveData>
    {
        public FriendRecommendGet()
            : base(sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFriend> friends;
        }
    }
}
