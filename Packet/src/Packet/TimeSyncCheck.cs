/*
 * Sends the client's current timestamp from Util.GetJavaScriptTimestamp to the server; the reply
 * is empty and OnResponse does nothing.
 */
using UnityEngine;

namespace Packet
{
    using SendData = TimeSyncCheck.SendData;
    using ReceiveData = TimeSyncCheck.ReceiveData;

    public class TimeSyncCheck : Packet<SendData, ReceiveData>
    {
        /// <summary>
        /// The timestamp is taken when the packet is constructed, so any delay before sending is
        /// not reflected in now.
        /// </summary>
        public TimeSyncCheck() : base(association: true, sendData: new SendData
        {
            now = Util.GetJavaScriptTimestamp()
        }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            
        }

        public class SendData : SendDataBase
        {
            public long now;
        }
        
        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
