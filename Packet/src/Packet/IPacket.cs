/*
 * Lets a caller cancel any packet without knowing its data types.
 */
namespace Packet
{
	public interface IPacket
	{
		void CancelPacketProcess();
	}
}
