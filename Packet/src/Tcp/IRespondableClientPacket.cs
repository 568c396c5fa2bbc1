/*
 * Lets a sent request drop its pending reply through CancelPacketProcess.
 */
namespace Tcp
{
	public interface IRespondableClientPacket
	{
		void CancelPacketProcess();
	}
}
