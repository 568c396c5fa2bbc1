// The real-time server a TcpServer connection is assigned to.
public class ConnectionInfo
{
	public string serverKey;
	/// <summary>
	/// Host and port are kept together in one string.
	/// </summary>
	public string hostAndPort;
}
