// The contest game room the server picked for the player, and the real-time server holding it.
public class CRoomInfo
{
	public string roomId;
	public Packet.TcpServerInfo tcpServerInfo;
}
