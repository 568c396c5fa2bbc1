/*
 * Fetches TCP server details and, when the reply has them, initializes the TCP connector with them
 * plus the account id, character id and session id. TcpServerInfo holds a server key and a list of
 * host-and-port strings.
 */
using System.Collections.Generic;

namespace Packet
{
    public class TcpServerInfo
    {
        public string serverKey;
        public List<string> hostAndPorts;
    }
    
    public class TcpServerGet : Packet<TcpServerGet.SendData, TcpServerGet.ReceiveData>
    {
        /// <summary>
        /// Unlike the other packets here, this one passes doModal: false to the base constructor.
        /// </summary>
        public TcpServerGet() : base(association: true, sendData: new SendData(), encrypt: false, doModal: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // Without server info the connector is left uninitialized.
            if (data.tcpServerInfo == null)
            {
                return;
            }

            TcpServer.InitConnector(data.tcpServerInfo, GameData.Account.id, GameData.Character.id, MonoSingleton<Session>.instance.sessionId);
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public TcpServerInfo tcpServerInfo;
        }
    }
}
