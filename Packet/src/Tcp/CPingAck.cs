/*
 * Empty acknowledgement of a server ping, sent by SPing at most once in any three-second window.
 */
namespace Tcp
{
	public class CPingAck : ClientPacket {
		public CPingAck()
		{
			
		}
	}
}
