namespace Tcp
{
	// A client packet the server does not answer; its public fields are the payload.
	public abstract class ClientPacket
	{
		public void Send()
		{
			// No reply handler is stored; the packet still takes a seq and is dropped while not
			// connected.
			TcpServer.Send(this, null);
		}
	}
}
