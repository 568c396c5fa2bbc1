namespace Packet
{
	// request body of a packet: its public fields
	public class SendDataBase
	{
	}
}
