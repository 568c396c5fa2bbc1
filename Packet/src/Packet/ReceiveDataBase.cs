namespace Packet
{
	// the "data" of a reply
	public class ReceiveDataBase
	{
		// the request this reply answers (not on the wire)
		public SendDataBase __sendData;
	}
}
