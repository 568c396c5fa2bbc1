/*
 * Request with no payload whose response carries an assetBundle string; OnResponse leaves it
 * untouched.
 */
namespace Packet
{
    public class UrlGet : Packet<UrlGet.SendData, UrlGet.ReceiveData>
    {
        public UrlGet() : base(false, new SendData(), false, true) { }        
        protected override void OnResponse(ReceiveData data) { }
        public class SendData : SendDataBase { }

        public class ReceiveData : ReceiveDataBase
        {
            public string assetBundle;
        }
    }
}
