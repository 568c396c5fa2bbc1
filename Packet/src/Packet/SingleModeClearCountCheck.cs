/*
 * Asks the server whether the single-mode clear counts were reset. When reset is true both
 * GameData maps are cleared in place; otherwise they are left as they are. Clearing in place
 * requires both maps to be non-null.
 */
namespace Packet
{
    public class SingleModeClearCountCheck : Packet<SingleModeClearCountCheck.SendData, SingleModeClearCountCheck.ReceiveData>
    {
        public SingleModeClearCountCheck() : base(association: true,
            sendData: new SendData(), encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            if (data.reset)
            {
                GameData.SingleModeClearCountInfo.Clear();
                GameData.SingleModeClearCountResetCountInfo.Clear();
            }
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public bool reset;
        }
    }
}
