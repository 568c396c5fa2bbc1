/*
 * Enters a couple event with a chosen NPC id, and when the reply carries a non-empty event info
 * list, passes it to GameData.EventInfo.UpdateEventInfo; otherwise nothing changes.
 */
using System.Collections.Generic;

namespace Packet {
 public class CoupleEventEnter : Packet<CoupleEventEnter.SendData, CoupleEventEnter.ReceiveData> {
     public CoupleEventEnter(string eventId, string npcId) : base(false, new SendData() { 
             eventId = eventId,
             npcId = npcId
     }, false, true) { }
     protected override void OnResponse(ReceiveData data)
     {
         if (data.eventInfos.IsNullOrEmpty() == false)
             GameData.EventInfo.UpdateEventInfo(data.eventInfos);
     }

     public class SendData : SendDataBase
     {
         public string eventId;
         public string npcId;
     }

     public class ReceiveData : ReceiveDataBase
     {
         public List<SEventInfo> eventInfos;
     }
 }
}
