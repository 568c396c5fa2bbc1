/*
 * Reloads the following and follower lists into GameData and passes both to MessengerManager.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FollowListGet : Packet<FollowListGet.SendData, FollowListGet.ReceiveData>
    {
        public FollowListGet()
            : base(sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // A null list keeps the previous one, so a partial reply does not erase the cached
            // friends.
            if (data.followingList != null)
            {
                GameData.Followings = data.followingList;
            }

            if (data.followerList != null)
            {
                GameData.Followers = data.followerList;
            }

            // Both lists are pushed even when neither was replaced, so the messenger receives
            // whatever GameData currently holds.
            MessengerManager.UpdateFriendsInfo(GameData.Followings);
            MessengerManager.UpdateFriendsInfo(GameData.Followers);
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFriend> followingList;
            public List<CFriend> followerList;
        }
    }
}
