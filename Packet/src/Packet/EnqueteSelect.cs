/*
 * Sends the chosen survey option index to the server.
 */
using System;

namespace Packet
{
    public class EnqueteSelect : Packet<EnqueteSelect.SendData, EnqueteSelect.ReceiveData>
    {
        public EnqueteSelect(int idx)
            : base(useBusyCursor: false, sendData: new SendData { idx = idx })
        {
            // Both values are stored on the account when the packet is built, before any server
            // answer, and the UTC time marks that moment.
            GameData.Account.selectedEnqueteDT = System.DateTime.UtcNow;
            GameData.Account.selectedEnqueteIdx = idx;
        }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public int idx;
        }

        public class ReceiveData : ReceiveDataBase
        { }
    }
}
