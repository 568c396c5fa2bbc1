/*
 * Unfollows an account and removes it from GameData.Followings once the server replies.
 */
namespace Packet
{
    public class FriendUnfollowing : Packet<FriendUnfollowing.SendData, FriendUnfollowing.ReceiveData>
    {
        public FriendUnfollowing(string friendAccountId)
            : base(sendData: new SendData { friendAccountId = friendAccountId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            var friendAccountId = (data.__sendData as SendData).friendAccountId;
            int idx = -1;

            // A linear search finds the first entry whose id matches. For example, ids [a, b, c]
            // with target b give idx 1, which leaves [a, c].
            for (int i = 0; i < GameData.Followings.Count; i++)
            {
                if (GameData.Followings[i].id == friendAccountId)
                {
                    idx = i;
                    break;
                }
            }

            // idx stays -1 when the id is absent, and the list is then left as is. Later entries
            // with the same id are not removed.
            if (idx > -1)
            {
                GameData.Followings.RemoveAt(idx);
            }
        }

        public class SendData : SendDataBase
        {
            public string friendAccountId;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
