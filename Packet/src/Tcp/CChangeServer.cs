/*
 * Client packet whose response handler and reply data are both empty, so replies change nothing.
 */
namespace Tcp
{
    public class CChangeServer : RespondableClientPacket<CChangeServer.ReceiveData>
    {
        protected override void OnResponse(ReceiveData data)
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
