/*
 * Client ping packet with no payload, sent as a plain ClientPacket with no reply.
 */
namespace Tcp
{
	public class CPing : ClientPacket {
		public CPing()
		{
			
		}
	}
}
