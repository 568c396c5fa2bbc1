/*
 * Stores per-account player preferences through Unity's PlayerPrefs, prefixing each key with the
 * current account id so that accounts sharing a device keep separate values. The typed getters and
 * setters forward to PlayerPrefs. The Base64 helpers encode strings as UTF-8 bytes and pair them
 * with a CRC32 of those bytes; WriteStringWithCrc stores that checksum under key+"Crc", and
 * CheckCrc and TryReadStringWithCrc compare against it on read. Costume and dye lists are saved as
 * JSON under keys that also carry a character id. GameData.Account, and for the list methods
 * GameData.Character, must be set before any call because key building reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * UnityEngine.PlayerPrefsのwrapper。
 * キーをアカウントIDで修飾する。
 */
public class UserPrefs {

	/// <summary>
	/// Prefixes the account id, so account "42" and key "volume" become "42:volume"; every other
	/// prefixed key is built on top of this.
	/// </summary>
	private static string PKey(string key) {
		return GameData.Account.id + ":" + key;
	}

	public static void DeleteKey(string key) {
		PlayerPrefs.DeleteKey(PKey(key));
	}

    public static float GetFloat(string key, float defaultValue = 0.0f) {
        return PlayerPrefs.GetFloat(PKey(key), defaultValue);
    }

    public static int GetInt(string key, int defaultValue = 0) {
        return PlayerPrefs.GetInt(PKey(key), defaultValue);
    }

    public static string GetString(string key, string defaultValue = "") {
        return PlayerPrefs.GetString(PKey(key), defaultValue);
    }

	public static bool HasKey(string key) {
		return PlayerPrefs.HasKey(PKey(key));
	}

	/// <summary>
	/// Writes all modified PlayerPrefs to disk, not only this account's keys.
	/// </summary>
	public static void Save() {
		PlayerPrefs.Save();
	}

    public static void SetFloat(string key, float value) {
        PlayerPrefs.SetFloat(PKey(key), value);
    }

    public static void SetInt(string key, int value) {
        PlayerPrefs.SetInt(PKey(key), value);
    }

    public static void SetString(string key, string value) {
        PlayerPrefs.SetString(PKey(key), value);
    }

	/// <summary>
	/// Holds a decoded string with the CRC32 of its UTF-8 bytes; crc is 0 when the value is empty
	/// or the default.
	/// </summary>
	public struct StringAndCrc {
		public string value;
		public int crc;
		public StringAndCrc(string value, int crc) {
			this.value = value;
			this.crc = crc;
		}
	}

	public static StringAndCrc SetStringBase64 (string key, string strValue) {
		// An empty value is stored as-is and reported with crc 0, matching what the read side
		// returns for an empty value.
		if (strValue == string.Empty) {
			SetString (key, strValue);
			return new StringAndCrc (strValue, 0);	// sets empty value and 0 crc
		} else {
			var bytes = System.Text.Encoding.UTF8.GetBytes (strValue);
			SetString (key, System.Convert.ToBase64String(bytes));
			return new StringAndCrc (strValue, CRC32.Calc (bytes));
		}
	}

	public static StringAndCrc GetStringBase64 (string key, string defaultValue = "") {
		var res = GetString (key, defaultValue);
		// A value equal to the default, which includes an absent key, is returned undecoded with
		// crc 0; any other stored text must be valid Base64, or FromBase64String throws a
		// FormatException.
		if (res == defaultValue) {
			return new StringAndCrc (res, 0);
		} else {
			var bytes = System.Convert.FromBase64String (res);
			return new StringAndCrc(System.Text.Encoding.UTF8.GetString(bytes), CRC32.Calc(bytes));
		}
	}

	// 読み出した文字列にCRCチェックする
	public static bool CheckCrc(string key) {
		// A key that was never written counts as valid.
		if (!HasKey(key))
		{
			return true;
		}

		var readed = GetStringBase64 (key, string.Empty);
		// An empty value passes without a checksum entry; a non-empty value fails if key+"Crc" is
		// missing or differs from the CRC of the decoded bytes.
		if (readed.value != string.Empty) {
			if(HasKey(key + "Crc")) 
			{
				int crcReaded = GetInt (key+"Crc", 0);
				if (crcReaded != readed.crc) {		// 保存してあるバイト列のcrcと、保存してあるcrc値が一致しない場合はエラー
					return false;	// CRCチェックにて不正と断定
				}
			}
			else
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Runs the same checks as CheckCrc but skips the HasKey test, so a missing key reads as "" and
	/// returns true; strValue is assigned even when false is returned.
	/// </summary>
	public static bool TryReadStringWithCrc(string key, out string strValue)
	{
		var crc = GetStringBase64 (key, string.Empty);
		strValue = crc.value;
		if (strValue != string.Empty) {
			if (HasKey (key + "Crc")) {
				int readCrc = GetInt (key + "Crc", 0);
				if (readCrc != crc.crc) {   // 保存してあるバイト列のcrcと、保存してあるcrc値が一致しない場合はエラー
					return false;   // CRCチェックにて不正と断定
				}
			}
			else { 
				return false;
			}
		}
		return true;
	}


	/// <summary>
	/// Writes the encoded value first, then its CRC; an empty string stores 0 under key+"Crc".
	/// </summary>
	public static void WriteStringWithCrc(string key, string strValue)
	{
		StringAndCrc crc = UserPrefs.SetStringBase64 (key, strValue);
		UserPrefs.SetInt (key + "Crc", crc.crc);     
	}

	/// <summary>
	/// 始めから付いている表情・肌色を、新着リストから取り除いて返す
	/// </summary>
	/// <returns>The contain face and skin.</returns>
	/// <param name="costumeIds">Costume identifiers.</param>
	private static List<string> GetNotContainFaceAndSkin(List<string> costumeIds)
	{
		var res = new List<string>();
		for (int i = 0; i < costumeIds.Count; i++)
		{
			// Each id must resolve in Def.costumeDefinition.costumes; only entries whose type is
			// neither "face" nor "skinColor" are kept.
			var costume = Def.costumeDefinition.costumes[costumeIds[i]];
			if (costume.type != "face" && costume.type != "skinColor")
			{
				res.Add(costumeIds[i]);
			}
		}
		return res;
	}

	/// <summary>
	/// シングルモードでのステージ開始時に使用した衣装のidを記録する
	/// </summary>
	/// <param name="chapterIdx">Chapter identifier.</param>
	/// <param name="npcIdx">Npc identifier.</param>
	/// <param name="stageNum">Stage number.</param>
	/// <param name="costumeIds">Costume identifiers.</param>
	public static void SetSingleModeStagePrevCostumes(int chapterIdx, int npcIdx, int stageNum, List<string> costumeIds)
	{
		// Packs the stage into one number, e.g. chapter 2, npc 3, stage 5 gives 20305, for a key
		// of "characterId:20305" before the account prefix; this stays distinct only while npcIdx
		// and stageNum are below 100.
		var key = string.Format("{0}:{1}", GameData.Character.id, chapterIdx * 10000 + npcIdx * 100 + stageNum);
		var json = JsonMapper.Serialize(GetNotContainFaceAndSkin(costumeIds));
		SetString(key, json);
	}

	/// <summary>
	/// シングルモードでのステージ開始時に使用した衣装のidを取得する
	/// </summary>
	/// <returns>The single mode stage prev costumes.</returns>
	/// <param name="chapterIdx">Chapter identifier.</param>
	/// <param name="npcIdx">Npc identifier.</param>
	/// <param name="stageNum">Stage number.</param>
	public static List<string> GetSingleModeStagePrevCostumes(int chapterIdx, int npcIdx, int stageNum)
	{
		var key = string.Format("{0}:{1}", GameData.Character.id, chapterIdx * 10000 + npcIdx * 100 + stageNum);
		var json = GetString(key, string.Empty);
		// Returns null when nothing was recorded, unlike the new-costume and dye getters, which
		// return an empty list.
		if (StringExtentions.IsNullOrEmpty(json)) return null;

		return JsonMapper.Deserialize<List<string>>(json);
	}

    /// <summary>
    /// 関係コンテストのonOpen時に使用した衣装のidを記録する
    /// </summary>
    /// <param name="contestKey">Contest key.</param>
    /// <param name="costumes">Costumes.</param>
	public static void SetContestPrevCostumes(string contestKey, List<CostumeInfo> costumes)
	{
		var key = string.Format("{0}:{1}", GameData.Character.id, contestKey);
        var costumeIds = new List<string>();
        for (int i = 0; i < costumes.Count; i++)
        {
            // Collects each costume's di value as the id to record.
            costumeIds.Add(costumes[i].di);
        }
        var json = JsonMapper.Serialize(GetNotContainFaceAndSkin(costumeIds));
		SetString(key, json);
    }

    /// <summary>
    /// 関係コンテストのonOpen時に使用した衣装のidを取得する
    /// </summary>
    /// <returns>The contest prev costumes.</returns>
    /// <param name="contestKey">Contest key.</param>
	public static List<string> GetContestPrevCostumes(string contestKey)
    {
		var key = string.Format("{0}:{1}", GameData.Character.id, contestKey);
        var json = GetString(key, string.Empty);
        if (StringExtentions.IsNullOrEmpty(json)) return null;

        return JsonMapper.Deserialize<List<string>>(json);
    }

	/// <summary>
	/// もう一つのキャラクターの方にも、新着リストを追加する
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public static void AddNewCostumeIdsForOtherGender(string itemId)
	{
		// Needs at least two characters; the first one whose id differs from the current character
		// is the target.
		if (GameData.MyCharacters.Count < 2) throw new Exception("you should have Male character!");

		CCharacter otherCharacter = null;
		foreach (var c in GameData.MyCharacters)
		{
			if (c.id != GameData.Character.id)
			{
				otherCharacter = c;
				break;
			}
		}

		var currentList = GetNewCostumeIds(otherCharacter.id);
		// Checks for the id first so that repeated calls do not duplicate it.
		if (!currentList.Contains(itemId)) currentList.Add(itemId);

		SetNewCostumeIds(currentList, otherCharacter.id);
	}

	/// <summary>
	/// 始めて獲得した衣服のidリストを保存しておく
	/// </summary>
	/// <param name="costumeIds">Costume identifiers.</param>
	public static void SetNewCostumeIds(List<string> costumeIds, string characterId=null)
	{
		// A null characterId means the current character, so both overloads of use share one key
		// format.
		var key = string.Format("newCostumeIds:{0}", characterId == null ? GameData.Character.id: characterId);
		var json = JsonMapper.Serialize(costumeIds);
		SetString(key, json);
	}

	/// <summary>
	/// 始めて獲得した衣服のidリストを取得する
	/// </summary>
	/// <returns>The new costume identifiers.</returns>
	public static List<string> GetNewCostumeIds(string characterId=null)
	{
		var key = string.Format("newCostumeIds:{0}", characterId == null ? GameData.Character.id: characterId);
		var json = GetString(key, string.Empty);
		// An empty list instead of null lets callers such as AddNewCostumeIdsForOtherGender append
		// directly.
		if (StringExtentions.IsNullOrEmpty(json)) return new List<string>();

		return JsonMapper.Deserialize<List<string>>(json);
	}

	/// <summary>
	/// 始めて獲得した染色IDのリストを保存しておく
	/// </summary>
	/// <param name="dyeIds">Dye identifiers.</param>
	public static void SetNewDyeIds(List<string> dyeIds)
	{
		// Dye ids are kept only for the current character, under the lowercase "newdyeIds" prefix.
		var key = string.Format("newdyeIds:{0}", GameData.Character.id);
		var json = JsonMapper.Serialize(dyeIds);
		SetString(key, json);
	}

	/// <summary>
	/// 始めて獲得した染色IDのリストを取得する
	/// </summary>
	/// <returns>The new Dye identifiers.</returns>
	public static List<string> GetNewDyeIds()
	{
		var key = string.Format("newdyeIds:{0}", GameData.Character.id);
		var json = GetString(key, string.Empty);
		if (StringExtentions.IsNullOrEmpty(json)) return new List<string>();

		return JsonMapper.Deserialize<List<string>>(json);
	}

}
