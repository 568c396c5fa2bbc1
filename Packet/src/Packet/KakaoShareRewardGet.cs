/*
 * Claims a share reward for a message type, a share reason and a kakaoId.
 */
namespace Packet
{
    public class KakaoShareRewardGet : Packet<KakaoShareRewardGet.SendData, KakaoShareRewardGet.ReceiveData>
    {
        public KakaoShareRewardGet(CKakaoSendQuota.KakaoMsgType type, SNSShareDialog.ShareReason shareReason, string kakaoId)
            : base(useBusyCursor: false, sendData: new SendData { type = type, shareReason = shareReason, kakaoId = kakaoId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // The account's share count info and the global send quota are both replaced with the
            // server's values, even when those are null. The returned reward stays in ReceiveData.
            GameData.Account.kakaoShareCntInfo = data.kakaoShareCntInfo;
            GameData.KakaoSendQuota = data.kakaoSendQuota;
        }

        public class SendData : SendDataBase
        {
            public CKakaoSendQuota.KakaoMsgType type;
            public SNSShareDialog.ShareReason shareReason;
            public string kakaoId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public DailyInitValue kakaoShareCntInfo;
            public CKakaoSendQuota kakaoSendQuota;
            public CReward reward;
        }
    }
}
