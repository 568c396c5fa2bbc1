/*
 * Claims the invite reward at the given index and overwrites the account's kakaoInviteRewardInfo
 * with the server's copy. The returned reward itself is not applied by OnResponse.
 */
namespace Packet
{
    public class KakaoInviteRewardGet : Packet<KakaoInviteRewardGet.SendData, KakaoInviteRewardGet.ReceiveData>
    {
        public KakaoInviteRewardGet(int index)
            : base(useBusyCursor: false, sendData: new SendData() { index = index })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.kakaoInviteRewardInfo = data.kakaoInviteRewardInfo;
        }

        public class SendData : SendDataBase
        {
            public int index;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public KakaoInviteInfo kakaoInviteRewardInfo;
            public CReward reward;
        }
    }
}
