/*
 * Wraps one product dictionary from the native product list, copying fields by fixed keys. RawData
 * keeps the whole dictionary.
 */
using System.Collections.Generic;

namespace Seltaria
{
	public class ProductInfo
	{
		public string ProductID { get; private set; }
		public string Name { get; private set; }
		public int PaidCash { get; private set; }
		public int BonusCash { get; private set; }
		public string LocalPrice { get; private set; }
		public int PriceInt { get; private set; }
		public string PriceText { get; private set; }
		public Dictionary<string, object> RawData { get; private set; }

		/// <summary>
		/// Every key must be present and hold the exact type. A missing key throws, and an (int)
		/// unboxing fails if Parse stored a long or a double.
		/// </summary>
		internal ProductInfo(Dictionary<string, object> rawData)
		{
			ProductID = (string)rawData["pid"];
			Name = (string)rawData["name"];
			PaidCash = (int)rawData["paid"];
			BonusCash = (int)rawData["bonus"];
			LocalPrice = (string)rawData["localprice"];
			PriceInt = (int)rawData["price_int"];
			PriceText = (string)rawData["price"];
			RawData = rawData;
		}
	}
}
