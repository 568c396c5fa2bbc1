/*
 * Asks for a string-keyed map of CRC values and hands it to Def.EnsureCRCs when present; a missing
 * map is ignored.
 */
using System.Collections.Generic;

namespace Packet {
public class DefinitionDiff : Packet<DefinitionDiff.SendData, DefinitionDiff.ReceiveData> {
 public DefinitionDiff() : base(false, new SendData(), false, false) { }
 protected override void OnResponse(ReceiveData data)
 {
     if (data.crcs != null)
         Def.EnsureCRCs(data.crcs);
 }

     public class SendData : SendDataBase
     {

     }

     public class ReceiveData : ReceiveDataBase
     {
         public Dictionary<string, int> crcs;
     }
 }
}
