/*
 * Friend data for the messenger and friend lists, with avatars and stage numbers kept per gender.
 * The messenger admin account is recognized by its id and has no avatar.
 */
using System;
using System.Collections.Generic;
public class CFriendAvatar {
	public string id;
	public string name;
	public Gender gender;
}
public class CFriend {
	public string id = string.Empty;
	public string name = string.Empty;
	public string kakaoId = string.Empty;
	public string statusMsg = string.Empty;
	public int exp = 0;
	public Dictionary<Gender, CFriendAvatar> avatarMap = new Dictionary<Gender, CFriendAvatar>();
	public string aUrl = null;
	public string kUrl = null;
	public KakaoPicStatus kpicSts = KakaoPicStatus.FRIEND;
	public Dictionary<Gender, int> stageNumMap = new Dictionary<Gender, int>();
	public int ranking = -1;
	public string frameId;
	
	public CFriend() {}
	
	public CFriendAvatar GetFriendAvatar() {
		if (IsMessengerMaster()) {
			return null;
		}
		// Looks up the avatar for the current character's gender. The Dictionary indexer throws
		// KeyNotFoundException if that gender has no entry.
		return this.avatarMap[GameData.Character.gender];
	}
	
	public CFriendAvatar GetFriendAvatar(Gender gender) {
		return this.avatarMap[gender];
	}
	
	public CFriendAvatar GetFriendAvatar(string gender) {
		// Enum.Parse needs an exact member name and throws ArgumentException otherwise.
		return this.avatarMap[(Gender)Enum.Parse(typeof(Gender), gender)];
	}
	
	public bool IsMessengerMaster() {
		return id == Def.messengerDefinition.messengerAdminId;
	}
	
	/// <summary>
	/// Builds a local friend for the admin account with only the id and the localized name set.
	/// </summary>
	public static CFriend GetMessengerMasterFriend() {
		return new CFriend(){
			id = Def.messengerDefinition.messengerAdminId,
			name = ST.GetMessengerST("messengerAdminName")};
	}

	public int GetLev() {
		return Def.expDefinition.GetLevByExp(this.exp);
	}
}

public class CKakaoFriend : CFriend 
{
	public string photoUrl = string.Empty;
	public bool played = false;
	public string kakaoName = string.Empty;
	public bool messageBlocked = false;
}
