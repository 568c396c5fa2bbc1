/*
 * Requests definition data for new keys and for existing keys with their int values, adding
 * language, app version and OS, and receives changed entries, each with a CRC and a data string.
 */
using System.Collections.Generic;

namespace Packet {
	public class DefinitionGet : Packet<DefinitionGet.SendData, DefinitionGet.ReceiveData> {
		/// <summary>
		/// Null arguments become empty collections, so the loop in OnResponse always has a map to
		/// walk.
		/// </summary>
		public DefinitionGet(List<string> newItems, Dictionary<string, int> existingItems) : base(false, new SendData() { 
			n = newItems ?? new List<string>(),
			u = existingItems ?? new Dictionary<string, int>(),
			lang = PhoneInterface.GetSelectedLang(),
			ver = UnityEngine.Application.version,
			os = PhoneInterface.GetOS()
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			// Each sent existing key missing from changes gets an empty ReceiveItem, with crc 0
			// and data null; e.g. u with a and b and changes with only a gains an entry for b.
			foreach (var kvp in sendData.u)
			{
				if (data.changes.ContainsKey(kvp.Key) == false)
					data.changes.Add(kvp.Key, new ReceiveItem());
			}
		}

		public class SendData : SendDataBase {
			public List<string> n; //new
			public Dictionary<string, int> u; //use
			public LanguageType lang;
			public string ver;
			public string os;
		}

		public class ReceiveItem {
			public int crc;
			public string data;
		}

		public class ReceiveData : ReceiveDataBase {
			public Dictionary<string, ReceiveItem> changes;
		}
	}
}
