/*
 * Selects a character on the server, and on reply makes it the current character and loads its
 * data into GameData: items, brand-new timestamps, optional item sets, histories, event infos and
 * chat data. It then sets tutorial state by gender, updates analytics and logging, rebuilds
 * mission definitions and schedules local notifications. Last, it requests a TCP server when no
 * connection exists.
 */
using System.Collections.Generic;

namespace Packet {
	public class CharacterSelect : Packet<CharacterSelect.SendData, CharacterSelect.ReceiveData> {
		/// <summary>
		/// Kept because SendData holds only the id and gender, while OnResponse needs the whole
		/// character object.
		/// </summary>
		private CCharacter selectedCharacter;

		/// <summary>
		/// character must not be null, because its id and gender are read while SendData is built.
		/// </summary>
		public CharacterSelect(CCharacter character) : base(false, new SendData() {
				characterId = character.id,
				gender = character.gender
		}, false, true) { 
			selectedCharacter = character;
		}
		protected override void OnResponse(ReceiveData data)
		{
			PhoneInterface.analyzerProvider.OnSelectCharacter(selectedCharacter.gender);
			// Set before InitNewDyeList and before the chapter and mission calls below, which read
			// GameData.Character.
			GameData.Character = selectedCharacter;
			GameData.Character.InitNewDyeList();
			
			if (selectedCharacter.gender == Gender.m)
			{
				TutorialManager.Instance.enable = false;
			}
			else
			{
				TutorialManager.Instance.enable = true;
				TutorialManager.Instance.UpdateKeyword();
			}
			GameData.Items.Initialize(data.items);
			GameData.BrandnewCntManager.Initialize(data.brandnewItemTimestamps);
			// Each optional field is applied only when present; an absent one leaves whatever
			// value GameData already held.
			if (data.otherGenderItems != null)
				GameData.OtherGenderItems.Initialize(data.otherGenderItems);
			if (data.materials != null)
				GameData.Materials.Initialize(data.materials);

			if (data.eventInfos != null)
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
			
			if (data.pictorialAppraisedHistory != null)
				GameData.PictorialAppraisedHistory = data.pictorialAppraisedHistory;
			
			if (data.newFamilyChatData != null)
				FamilyManager.SetNewCahtData(data.newFamilyChatData);

			if (data.singleModeClearCountInfo != null)
				GameData.SingleModeClearCountInfo = data.singleModeClearCountInfo;

			if (data.singleModeClearCountResetCountInfo != null)
				GameData.SingleModeClearCountResetCountInfo = data.singleModeClearCountResetCountInfo;
				
			PhoneInterface.logProvider.SetCurrentChapter(GameData.Character.GetCurrentSingleModeChapterIdx());
			PhoneInterface.logProvider.SetGender(sendData.gender);
			PhoneInterface.logProvider.LogCharacterSelect(sendData.characterId, sendData.gender);
			Def.missionDefinition.ReconstructMissionDef(GameData.Character.gender);

			Singleton<LocalNotificationManager>.instance.SetLocalNotificationForNewStartEvent();

			// A new TCP server request is sent only when there is no connection yet, so an
			// existing connection is left as is.
			if (TcpServer.conn == null)	{
				new TcpServerGet().Send(null, null);
			}
		}

		public class SendData : SendDataBase
		{
			public string characterId;
			public Gender gender;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CItem> items;
			public List<CItem> otherGenderItems;
			public List<CMaterial> materials;
			public List<SEventInfo> eventInfos;
			public List<CRoulette> friendRoulettes;
			public List<CRoulette> roulettes;
			public List<CPictorialAppraisal> pictorialAppraisedHistory;
			public CFamilyChatCntInfo newFamilyChatData;
			public Dictionary<string, int> singleModeClearCountInfo;
			public Dictionary<string, int> singleModeClearCountResetCountInfo;
			public List<int> brandnewItemTimestamps;
		}
	}
}
