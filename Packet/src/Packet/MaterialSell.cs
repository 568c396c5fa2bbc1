/*
 * Sells cnt units of a material, blocking input. When the reply carries the material left, it
 * replaces the held entry; otherwise the local materials stay as they were.
 */
namespace Packet
{
	public class MaterialSell : Packet<MaterialSell.SendData, MaterialSell.ReceiveData>
	{
		public MaterialSell(string materialId, int cnt)
			: base(useBusyCursor: true, sendData: new SendData { materialId = materialId, cnt = cnt })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.material != null)
			{
				GameData.Materials.Replace(data.material);
			}
		}

		public class SendData : SendDataBase
		{
			public string materialId;
			public int cnt;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public CReward reward;		// the price; the caller applies it
			public CMaterial material;	// what is left
		}
	}
}
