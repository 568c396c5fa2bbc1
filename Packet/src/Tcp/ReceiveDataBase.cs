/*
 * The empty base that every reply payload type R must derive from.
 */
namespace Tcp
{
	public class ReceiveDataBase
	{
	}
}
