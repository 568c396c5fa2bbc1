/*
 * Follows one account by id and appends the CFriend returned by the server to GameData.Followings.
 */
namespace Packet
{
    public class FriendFollowing : Packet<FriendFollowing.SendData, FriendFollowing.ReceiveData>
    {
        public FriendFollowing(string friendAccountId)
            : base(sendData: new SendData { friendAccountId = friendAccountId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // The entry is appended as returned; the list is not searched for an existing entry
            // first.
            GameData.Followings.Add(data.addedFriend);
        }

        public class SendData : SendDataBase
        {
            public string friendAccountId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CFriend addedFriend;
        }
    }
}
