/*
 * Creates a character from a name, a gender and starting costumes, given both as ids and as
 * CostumeInfo entries; on reply the new character is added to GameData.MyCharacters and the
 * tutorial keyword is refreshed.
 */
using System.Collections.Generic;

namespace Packet {
	public class CharacterCreate : Packet<CharacterCreate.SendData, CharacterCreate.ReceiveData> {
		public CharacterCreate(string characterName, string gender, List<string> costumeIds, List<CostumeInfo> costumes) : base(true, new SendData() {
				characterName = characterName,
				gender = gender,
				costumeIds = costumeIds,
				costumes = costumes
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			GameData.MyCharacters.Add(data.character);
			TutorialManager.Instance.UpdateKeyword();
			// CharacterSelect.OnResponse 에서 Character 세팅함.
		}

		public class SendData : SendDataBase {
			public string characterName;
			public string gender;
			public List<string> costumeIds;
			public List<CostumeInfo> costumes;
		}
		public class ReceiveData : ReceiveDataBase {
			public CCharacter character;
		}
	}
}
