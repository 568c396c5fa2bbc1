/*
 * Searches families by text, region index and pOption, all sent exactly as given. OnResponse
 * leaves the returned families list in ReceiveData without caching it anywhere.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FamilySearch : Packet<FamilySearch.SendData, FamilySearch.ReceiveData>
    {
        public FamilySearch(string searchStr, int regionIdx, int pOption)
            : base(useBusyCursor: true, sendData: new SendData { searchStr = searchStr, regionIdx = regionIdx, pOption = pOption })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string searchStr;
            public int regionIdx;
            public int pOption;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFamily> families;
        }
    }
}
