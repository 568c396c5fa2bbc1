/*
 * Resolves display text from the string tables held in Def. Every table lookup goes through Find,
 * so a missing table or key returns the caller's default, or else the key itself, instead of
 * failing. Besides the plain getters, it formats numbers and remaining times and picks the npc
 * table by the character's gender. It also hides an npc's name until a given stage is reached.
 */
using System;
using System.Collections.Generic;

public static class ST
{
	// Looks a key up in one string map; a missing map or key gives defaultValue, or the key itself.
	private static string Find(IDictionary<string, string> map, string key, string defaultValue = null)
	{
		string value;
		if (map != null && key != null && map.TryGetValue(key, out value))
		{
			return value;
		}
		// Example: with no entry for "x", Get("x") returns "x"; a null key with no default gives
		// null.
		return defaultValue ?? key;
	}

	private static CNpcST NpcST
	{
		// Gender m uses npcST_m; any other gender uses npcST_w.
		get { return (GameData.Character.gender == Gender.m) ? Def.npcST_m : Def.npcST_w; }
	}

	public static string Get(string key, string defaultValue = null)
	{
		return Find(Def.stringTable, key, defaultValue);
	}

	public static string GetDigitGroupingNumber(double number)
	{
		// The fallback pattern groups thousands and keeps up to two decimals; 1234.567 becomes
		// "1,234.57" where the culture groups with commas.
		return string.Format(Get("format_digitGrouping", "{0:#,0.##}"), number);
	}

	// Remaining time in words: the two largest units.
	public static string GetFormattedRemainTime(TimeSpan span, string zeroText = null)
	{
		// A zero or negative span gives zeroText when one is given, and otherwise is shown as 0
		// seconds.
		if (span <= TimeSpan.Zero)
		{
			if (zeroText != null)
			{
				return zeroText;
			}
			span = TimeSpan.Zero;
		}
		if (span.Days > 0)
		{
			// Example: 1 day 5 hours 30 minutes gives "1d 5h" with the fallback pattern, and the
			// minutes are dropped.
			return string.Format(Get("format_remainDayHour", "{0}d {1}h"), span.Days, span.Hours);
		}
		if (span.Hours > 0)
		{
			return string.Format(Get("format_remainHourMin", "{0}h {1}m"), span.Hours, span.Minutes);
		}
		if (span.Minutes > 0)
		{
			return string.Format(Get("format_remainMinSec", "{0}m {1}s"), span.Minutes, span.Seconds);
		}
		return string.Format(Get("format_remainSec", "{0}s"), span.Seconds);
	}

	// Remaining time in its largest unit only.
	public static string GetShortFormattedRemainTime(TimeSpan span)
	{
		// Only a negative span is clamped; zero falls through to "0s".
		if (span < TimeSpan.Zero)
		{
			span = TimeSpan.Zero;
		}
		if (span.Days > 0)
		{
			return string.Format(Get("format_remainDay", "{0}d"), span.Days);
		}
		if (span.Hours > 0)
		{
			return string.Format(Get("format_remainHour", "{0}h"), span.Hours);
		}
		if (span.Minutes > 0)
		{
			return string.Format(Get("format_remainMin", "{0}m"), span.Minutes);
		}
		return string.Format(Get("format_remainSec", "{0}s"), span.Seconds);
	}

	// Remaining time as hh:mm:ss (hours not wrapped at a day).
	public static string GetFormattedRemainTimeNumber(TimeSpan span, string zeroText = null)
	{
		if (span <= TimeSpan.Zero)
		{
			if (zeroText != null)
			{
				return zeroText;
			}
			span = TimeSpan.Zero;
		}
		// TotalHours is cast, so 26 hours 5 minutes 3 seconds reads "26:05:03".
		return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
	}

	public static string GetCostumeName(string costumeId)
	{
		return Find(Def.costumeST.costumeList, costumeId);
	}

	public static string GetCostumeSetName(string setId)
	{
		return Find(Def.costumeST.setName, setId);
	}

	public static string GetPartName(string part)
	{
		return Find(Def.costumeST.category, part);
	}

	public static string GetDyeBtnText(string dyeType)
	{
		return Find(Def.costumeST.dyeBtnText, dyeType);
	}

	public static string GetMaterialName(string materialId)
	{
		return Find(Def.costumeMaterialST, materialId);
	}

	public static string GetStockText(string key)
	{
		return Find(Def.stockST, key);
	}

	public static string GetEventST(string key, string defaultValue = null)
	{
		return Find(Def.eventST.events, key, defaultValue);
	}

	public static string GetEventTokenST(string tokenId)
	{
		return Find(Def.eventST.eventTokens, tokenId);
	}

	public static string GetFeverTimeST(string feverType)
	{
		return Find(Def.eventST.feverTypeDesc, feverType);
	}

	public static string GetContestTitle(string tcKey)
	{
		return Find(Def.tasteCatchST.contestTitles, tcKey);
	}

	public static string GetTasteCatchTitle(string tcKey)
	{
		return Find(Def.tasteCatchST.tasteCatchTitles, tcKey);
	}

	public static string GetTasteCatchConditionName(string condition)
	{
		return Find(Def.tasteCatchST.conditionText, condition);
	}

	public static string GetTasteCatchConditionInfo(string information)
	{
		return Find(Def.tasteCatchST.conditionInfos, information);
	}

	public static string GetContestPredefinedChat(string key)
	{
		// Predefined chat lines come from the main string table.
		return Get(key);
	}

	public static string GetRouletteST(string rouletteId, string defaultValue = null)
	{
		// Looks up "roulette_" plus the id; a missing entry falls back to the given default, or
		// else to the bare id.
		return Get("roulette_" + rouletteId, defaultValue ?? rouletteId);
	}

	public static string GetMissionST(string key)
	{
		return Find(Def.missionST, key);
	}

	public static string GetMessengerST(string key)
	{
		return Find(Def.messengerST, key);
	}

	public static string GetPictorialST(string key)
	{
		return Find(Def.pictorialST, key);
	}

	public static string GetCollectionST(string key)
	{
		return Find(Def.collectionST, key);
	}

	public static string GetStartStory(string key)
	{
		return Find(Def.generalST.startStory, key);
	}

	// An npc's name stays hidden until the stage (and talk phase) named in npcNameHide is reached.
	public static string GetNpcName(string npcKey, int stagePK = -1, int phase = -1)
	{
		NpcNameHidePrototype hide;
		var hides = Def.npcDefinition.npcNameHide;
		// Hiding is checked only when a stage is given (stagePK 0 or above) and the npc has an
		// entry in npcNameHide.
		if (stagePK >= 0 && hides != null && hides.TryGetValue(npcKey, out hide))
		{
			// Only the last two digits count as the stage number: 305 gives 5. Example: with a
			// hide at stage 5, phase 2, stage 4 is hidden, stage 5 phase 1 is hidden, and stage 5
			// phase 2 shows the name.
			int stageNum = stagePK % 100;
			if (stageNum < hide.stage || (stageNum == hide.stage && phase < hide.phase))
			{
				return Get("npcNameHidden", "???");
			}
		}
		// The name comes from the gender's npc table.
		return Find(NpcST.npcNames, npcKey);
	}

	public static string GetNpcSubtitle(string key)
	{
		return Find(NpcST.npcSubtitles, key);
	}

	public static string GetNpcActionsText(string key)
	{
		return Find(NpcST.npcTalks, key);
	}
}
