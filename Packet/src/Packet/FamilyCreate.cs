/*
 * Creates a family from a name, the flag p, a region index and a symbol name. On a response, the
 * server's asset delta is applied to the account, tagged with GetUseType.FamilyCreate.
 */
namespace Packet
{
    public class FamilyCreate : Packet<FamilyCreate.SendData, FamilyCreate.ReceiveData>
    {
        public FamilyCreate(string name, bool p, int regionIdx, string selectedSymbolName)
            : base(useBusyCursor: true, sendData: new SendData { name = name, p = p, regionIdx = regionIdx, selectedSymbolName = selectedSymbolName })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // A null assetDeltaInfo leaves the account's assets unchanged, and the returned
            // newfamily is not stored here.
            if (data.assetDeltaInfo != null)
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.FamilyCreate);
            }
        }

        public class SendData : SendDataBase
        {
            public string name;
            public bool p;
            public int regionIdx;
            public string selectedSymbolName;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CFamily newfamily;
            public AssetDeltaInfo assetDeltaInfo;
        }
    }
}
