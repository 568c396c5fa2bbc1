/*
 * Identifies this client to the TCP server with the last server key and the account, character and
 * session ids. The reply states whether the server treated this as a fresh connect or a reconnect.
 * The response then picks the matching DisconnectionHandler callback, connect or reconnect, and
 * invokes it only if it is set. Any other connect type value triggers no callback.
 */
namespace Tcp
{
	public class CSelfIdentify : RespondableClientPacket<CSelfIdentify.ReceiveData>
	{
        public class ReceiveData : ReceiveDataBase
        {
            public ConnectType connectType;
        }

        public enum ConnectType
        {
            Connect,
            Reconnect,
        }

        public string lastTcpServerHostAndPort;
        public string accountId;
        public string characterId;
        public string sessionId;

        public CSelfIdentify(ConnectionInfo lastServerInfo, string accountId, string characterId, string sessionId)
        {
            // When there is no previous connection info, the host-and-port field stays null
            // instead of throwing.
            this.lastTcpServerHostAndPort = lastServerInfo?.serverKey;
            this.accountId = accountId;
            this.characterId = characterId;
            this.sessionId = sessionId;
        }

        protected override void OnResponse(ReceiveData data)
        {
            switch (data.connectType)
            {
                case ConnectType.Connect:
                    MonoSingleton<DisconnectionHandler>.instance.OnTcpConnectCallback.CallIfNotNull();
                    break;

                case ConnectType.Reconnect:
                    MonoSingleton<DisconnectionHandler>.instance.OnTcpReconnectCallback.CallIfNotNull();
                    break;
            }
        }
	}
}
