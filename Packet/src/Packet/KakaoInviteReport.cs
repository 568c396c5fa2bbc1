/*
 * Reports an invite sent to kakaoId and replaces GameData.KakaoSendQuota with the quota the server
 * returns, so later reads see the server's value.
 */
namespace Packet
{
    public class KakaoInviteReport : Packet<KakaoInviteReport.SendData, KakaoInviteReport.ReceiveData>
    {
        public KakaoInviteReport(string kakaoId)
            : base(useBusyCursor: false, sendData: new SendData { kakaoId = kakaoId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.KakaoSendQuota = data.kakaoSendQuota;
        }

        public class SendData : SendDataBase
        {
            public string kakaoId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CKakaoSendQuota kakaoSendQuota;
        }
    }
}
