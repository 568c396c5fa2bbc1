/*
 * Holds alarm, privacy and audio choices in memory and writes each change to PlayerPrefs when it
 * is set; Init reloads them, falling back to the field defaults for keys never saved. Audio
 * setters also apply the value to SoundManager, and alarm setters pass it to authProvider.
 * UpdateGameSettings writes PlayerPrefs to disk before it sends. The night alarm has no field
 * here: it is read from and written to TermsDialog.
 */
using UnityEngine;

// Settings kept in PlayerPrefs (read before login); UpdateGameSettings sends the server's part.
public class GameSettings
{
	// What the server keeps (push alarms, messenger block, who sees the Kakao picture).
	public class RemoteStore
	{
		public bool alarmEnable;
		public bool nightAlarmEnable;
		public bool allowPictorialAppraised;
		public bool blockMsgWithoutFriend;
		public KakaoPicStatus kpicSts;
	}

	/// <summary>
	/// These are the PlayerPrefs key names; renaming one makes the stored choice fall back to its
	/// default.
	/// </summary>
	private const string KEY_ALARM = "alarmEnable";
	private const string KEY_ALLOW_PICTORIAL_APPRAISED = "allowPictorialAppraised";
	private const string KEY_BLOCK_MSG_WITHOUT_FRIEND = "blockMsgWithoutFriend";
	private const string KEY_KAKAO_PICTURE_OPTION = "kakaoPictureOption";
	private const string KEY_BGM_VOLUME = "bgmVolume";
	private const string KEY_BGM_MUTE = "bgmMute";
	private const string KEY_EFS_VOLUME = "efsVolume";
	private const string KEY_EFS_MUTE = "efsMute";

	/// <summary>
	/// Defaults for keys never saved: alarms and appraisal on, the Kakao picture set to FRIEND,
	/// full volume and nothing muted.
	/// </summary>
	private bool alarmEnable = true;
	private bool allowPictorialAppraised = true;
	private bool blockMsgWithoutFriend;
	private KakaoPicStatus kakaoPictureOption = KakaoPicStatus.FRIEND;
	private float bgmVolume = 1f;
	private bool bgmMute;
	private float efsVolume = 1f;
	private bool efsMute;

	public void Init()
	{
		alarmEnable = GetBool(KEY_ALARM, alarmEnable);
		allowPictorialAppraised = GetBool(KEY_ALLOW_PICTORIAL_APPRAISED, allowPictorialAppraised);
		blockMsgWithoutFriend = GetBool(KEY_BLOCK_MSG_WITHOUT_FRIEND, blockMsgWithoutFriend);
		// Stored as the enum's int, so reordering KakaoPicStatus changes what earlier saved values
		// mean.
		kakaoPictureOption = (KakaoPicStatus)PlayerPrefs.GetInt(KEY_KAKAO_PICTURE_OPTION, (int)kakaoPictureOption);
		bgmVolume = PlayerPrefs.GetFloat(KEY_BGM_VOLUME, bgmVolume);
		bgmMute = GetBool(KEY_BGM_MUTE, bgmMute);
		efsVolume = PlayerPrefs.GetFloat(KEY_EFS_VOLUME, efsVolume);
		efsMute = GetBool(KEY_EFS_MUTE, efsMute);
	}

	public void UpdateGameSettings()
	{
		// Writes PlayerPrefs to disk before the packet is built and sent.
		PlayerPrefs.Save();
		// Only the RemoteStore fields go to the server; volume and mute settings stay local.
		new Packet.GameSettingsUpdate(new RemoteStore
		{
			alarmEnable = AlarmEnable,
			nightAlarmEnable = NightAlarmEnable,
			allowPictorialAppraised = AllowPictorialAppraised,
			blockMsgWithoutFriend = BlockMsgWithoutFriend,
			kpicSts = KakaoPictureOption
		}).Send();
	}

	// once logged in: the push choices of a terms dialog shown in this run are forced onto the settings and the SDK
	public void ApplyTermsIfForced()
	{
		// The flag is cleared before the values are applied, so each time it is set the terms
		// choices are applied only once.
		if (TermsDialog.ForceSet)
		{
			TermsDialog.ForceSet = false;
			// Assigning through the setters also stores the choice and tells authProvider.
			AlarmEnable = TermsDialog.PushAlarmEnabled;
			NightAlarmEnable = TermsDialog.NightPushAlarmEnabled;
		}
	}

	public bool AlarmEnable
	{
		get { return alarmEnable; }
		set
		{
			alarmEnable = value;
			SetBool(KEY_ALARM, value);
			PhoneInterface.authProvider.EnablePushNotification(value);
		}
	}

	// The same stored choice the terms dialog asks for.
	public bool NightAlarmEnable
	{
		// Backed by TermsDialog instead of a field, so neither Init nor a new GameSettings resets
		// it.
		get { return TermsDialog.NightPushAlarmEnabled; }
		set
		{
			TermsDialog.NightPushAlarmEnabled = value;
			PhoneInterface.authProvider.EnableNightPushNotification(value);
		}
	}

	public bool AllowPictorialAppraised
	{
		get { return allowPictorialAppraised; }
		set { allowPictorialAppraised = value; SetBool(KEY_ALLOW_PICTORIAL_APPRAISED, value); }
	}

	public bool BlockMsgWithoutFriend
	{
		get { return blockMsgWithoutFriend; }
		set { blockMsgWithoutFriend = value; SetBool(KEY_BLOCK_MSG_WITHOUT_FRIEND, value); }
	}

	public KakaoPicStatus KakaoPictureOption
	{
		get { return kakaoPictureOption; }
		set { kakaoPictureOption = value; PlayerPrefs.SetInt(KEY_KAKAO_PICTURE_OPTION, (int)value); }
	}

	public float BGMVolume
	{
		get { return bgmVolume; }
		set
		{
			// Each audio setter stores the value and applies it to SoundManager immediately.
			bgmVolume = value;
			PlayerPrefs.SetFloat(KEY_BGM_VOLUME, value);
			SoundManager.SetBGMVolume(value);
		}
	}

	public bool BGMMute
	{
		get { return bgmMute; }
		set
		{
			bgmMute = value;
			SetBool(KEY_BGM_MUTE, value);
			SoundManager.SetBGMMute(value);
		}
	}

	public float EFSVolume
	{
		get { return efsVolume; }
		set
		{
			efsVolume = value;
			PlayerPrefs.SetFloat(KEY_EFS_VOLUME, value);
			SoundManager.SetEFSVolume(value);
		}
	}

	public bool EFSMute
	{
		get { return efsMute; }
		set
		{
			efsMute = value;
			SetBool(KEY_EFS_MUTE, value);
			SoundManager.SetEFSMute(value);
		}
	}

	private static bool GetBool(string key, bool defaultValue)
	{
		// Booleans are stored as 1 or 0, and any nonzero int reads back as true.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	private static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
