/*
 * Fetches the account's audition records with an empty request and replaces
 * GameData.Account.auditionInfo.auditionRecords with the returned list as a whole.
 */
using System.Collections.Generic;

namespace Packet {
   public class AuditionRecordListGet : Packet<AuditionRecordListGet.SendData, AuditionRecordListGet.ReceiveData> {
       public AuditionRecordListGet() : base(true, new SendData(), false, true) { }
       protected override void OnResponse(ReceiveData data)
       {
		   GameData.Account.auditionInfo.auditionRecords = data.auditionRecords;;
       }

       public class SendData : SendDataBase
       {

       }

       public class ReceiveData : ReceiveDataBase
       {
		   public List<CAuditionRecord> auditionRecords;
       }
   }
}
