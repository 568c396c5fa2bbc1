/*
 * Holds the login-provider base class. Subclasses supply the status, local user, contacts and
 * login flow, while this base handles unregistering, version checks and SeltariaSDK error dialogs.
 * The SDK failure callbacks from Unregister and CheckVersionAndMaintenance go to
 * OnSDKFailureShowDialog, which forwards to OnSDKFailure. Error codes without their own case fall
 * to DefaultSeltariaErrorHandler. The -130 non-blocked path reads showReregisterPopupCallback from
 * PhoneInterface.authProvider, so that instance must have it set. Invite times are kept in
 * UserPrefs under a key per id, and contact lookups go through accountIdToContacts, with
 * NullContact as the result when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Seltaria;
using UnityEngine;

public abstract class AuthProvider
{
	/// <summary>
	/// Member names are used verbatim by Contact.GetAccountId, so renaming one changes every
	/// account id and every contacts CRC built from them.
	/// </summary>
	public enum AuthType
	{
		tel,
		deviceId,
		seltaria,
		count
	}

	public enum AppUpdateType
	{
		NONE,
		RECOMMEND,
		FORCE
	}

	public enum LoginType
	{
		Debug,
		Kakao,
		Facebook,
		Googleplus,
		Guest
	}

	public enum Loading
	{
		none,
		initializing,
		authorizing,
		localUser,
		friends,
		allDataReady
	}

	public enum Status
	{
		uninitialized,
		none,
		logoff,
		logon,
		localUserReady,
		friendsReady,
		ready
	}

	public class Contact
	{
		public AuthType authType;

		public string id;

		public string name;

		public string photoURL;

		public string kakaoId;

		public bool messageBlocked;

		public bool supportedDevice;

		public string messageUserKey;

		public LoginType loginType;

		public Contact()
		{
		}

		public Contact(AuthType authType, string id, string name, string photoURL, string kakaoId, bool messageBlocked, bool supportedDevice, string messageUserKey = null)
		{
			this.authType = authType;
			this.id = id;
			this.name = name;
			this.photoURL = photoURL;
			this.kakaoId = kakaoId;
			this.messageBlocked = messageBlocked;
			this.supportedDevice = supportedDevice;
			// messageUserKey falls back to id when the argument is null, so a contact built here
			// has a non-null key whenever id is non-null.
			this.messageUserKey = messageUserKey ?? id;
		}

		public string GetAccountId()
		{
			// Example: authType seltaria and id "42" give "seltaria:42". CalcContactsCRC
			// concatenates these strings.
			return authType.ToString() + ":" + id;
		}
	}

	public class SnsInviteResult
	{
		public string userKey;

		public int status;
	}

	public delegate void OnGetVersionAndMaintenanceInfo(bool isMaintenance, string maintenanceMsg, string dataVer, string appVer, AppUpdateType appupdate, string marketUrl, bool isAllowedIP);

	/// <summary>
	/// Returned by GetContactByAccountId for every miss. ExistAccountId compares against it by
	/// reference, so a fresh empty Contact would not count as missing.
	/// </summary>
	public static readonly Contact NullContact = new Contact();

	protected Action<int> showReregisterPopupCallback;

	protected ILoginStateViewer viewer;

	public abstract Status status { get; protected set; }

	public abstract Contact localUser { get; protected set; }

	public abstract int timestamp { get; protected set; }

	public abstract string authToken { get; protected set; }

	public abstract List<Contact> unplayedContacts { get; protected set; }

	public abstract List<Contact> contacts { get; protected set; }

	public abstract int contactsCRC { get; protected set; }

	protected abstract Dictionary<string, Contact> accountIdToContacts { get; set; }

	public abstract void Initialize(string zone);

	public abstract void PrepareLogin(Action showLoginButtonCallback, Action<int> showReregisterPopupCallback, Action onAutoLoginSuccessCallback);

	public abstract void Login(LoginType loginType, Action callback);

	public void setLoginStateViewer(ILoginStateViewer viewer)
	{
		this.viewer = viewer;
	}

	public virtual void Logout(Action<bool> logoutCompleteCallback = null)
	{
		// The base only writes the logout log entry, and only while a session is logged in.
		if (Session.instance.isLoggedIn)
		{
			PhoneInterface.logProvider.LogLogout(GameData.Account.id);
		}
	}

	public virtual void Unregister(Action unregisterCompleteCallback = null)
	{
		// A LoggedInUserId below 1 means there is no SDK account to remove, so only the
		// NotSupportUnregisterPC message is shown.
		if (SeltariaSDK.Instance.LoggedInUserId < 1)
		{
			UI.ShowMessageBoxST("NotSupportUnregisterPC");
			return;
		}
		SeltariaSDK.Instance.Unregister(string.Empty, delegate
		{
			// On SDK success, the stored login info and terms agreement are cleared before the
			// caller's callback runs.
			SeltariaSDK.Instance.ClearLocalLoginInfo();
			SeltariaSDK.Instance.RemoveTermsPermanently();
			ExtensionMethods.CallIfNotNull(unregisterCompleteCallback);
		}, OnSDKFailureShowDialog);
	}

	public abstract void CancelUnregister(Action cancelUnregisterCompleteCallback = null);

	public abstract void EnablePushNotification(bool trueOrFalse, Action enablePushNotificationCompleteCallback = null);

	public abstract void EnableNightPushNotification(bool trueOrFalse, Action enableNightPushNotificationCompleteCallback = null);

	public abstract void SendPush(List<string> targets, string message, Action sendPushCompleteCallback = null);

	public abstract void ShowNotice();

	public virtual void CheckVersionAndMaintenance(OnGetVersionAndMaintenanceInfo callback)
	{
		SeltariaSDK.Instance.GetVersionInfo(delegate(bool isMaintenance, string maintenanceMsg, Dictionary<string, object> versionInfo)
		{
			// versionInfo must hold dataVer, appVer, appupdate and marketurl as strings. appupdate
			// must match an AppUpdateType name exactly, because Enum.Parse here is case-sensitive:
			// "FORCE" works but "force" throws. isAllowedIP is optional and defaults to false.
			callback(isMaintenance, maintenanceMsg, (string)versionInfo["dataVer"], (string)versionInfo["appVer"], (AppUpdateType)Enum.Parse(typeof(AppUpdateType), (string)versionInfo["appupdate"]), (string)versionInfo["marketurl"], versionInfo.ContainsKey("isAllowedIP") ? ((bool)versionInfo["isAllowedIP"]) : false);
		}, OnSDKFailureShowDialog);
	}

	public virtual void ShowTerms(Action onSuccess, Action onDisagreed)
	{
		// The base treats terms as already agreed, so it calls onSuccess at once and never calls
		// onDisagreed.
		ExtensionMethods.CallIfNotNull(onSuccess);
	}

	public virtual bool IsTermsAgreed()
	{
		return true;
	}

	protected static void OnSDKFailureShowDialog(int errorCode, string errorMsg, Dictionary<string, object> otherInfos)
	{
		OnSDKFailure(errorCode, errorMsg, otherInfos);
	}

	/// <summary>
	/// Turns an SDK dictionary value whose boxed type varies into an int. double and float truncate
	/// toward zero (12.9 gives 12), long narrows with a plain cast, and string goes through
	/// int.Parse, which throws on non-numeric text. A null reaches the final throw and fails at
	/// o.GetType().
	/// </summary>
	public static int GetIntFromObject(object o)
	{
		if (o is int)
		{
			return (int)o;
		}
		if (o is long)
		{
			return (int)(long)o;
		}
		if (o is double)
		{
			return (int)(double)o;
		}
		if (o is float)
		{
			return (int)(float)o;
		}
		if (o is string)
		{
			return int.Parse((string)o);
		}
		throw new Exception("unsupported value = " + o + ", type = " + o.GetType());
	}

	/// <summary>
	/// When showDialog is false, nothing is shown and onCloseCallback is not called. The -130,
	/// -132, -711 and -999 paths read otherInfos directly, so for those codes it must be non-null
	/// and hold the keys they use.
	/// </summary>
	public static void OnSDKFailure(int errorCode, string errorMsg, Dictionary<string, object> otherInfos, bool showDialog = true, Action onCloseCallback = null)
	{
		if (otherInfos != null)
		{
			using (Dictionary<string, object>.Enumerator enumerator = otherInfos.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, object> current = enumerator.Current;
				}
			}
		}
		if (!showDialog)
		{
			return;
		}
		switch (errorCode)
		{
		case -130:
		{
			string status = (string)otherInfos["status"];
			// A status of "blocked" shows the block reason, the remaining time and a
			// customer-service button. Any other status passes timeleft to the reregister popup
			// callback instead.
			if (status == "blocked")
			{
				string blockMessage = otherInfos.ContainsKey("message") ? ((string)otherInfos["message"]) : null;
				int timeLeft = GetIntFromObject(otherInfos["timeleft"]);
				// timeleft is taken as seconds, so 3600 becomes a one-hour TimeSpan before
				// formatting.
				string formattedRemainTime = ST.GetFormattedRemainTime(TimeSpan.FromSeconds(timeLeft));
				string titleKey = "titleAccountBlocked";
				string msgKey = "textAccountBlocked";
				string title = ST.Get(titleKey);
				// The text resource receives {0} as the block message, which is null when absent,
				// and {1} as the formatted remaining time.
				string message = string.Format(ST.Get(msgKey), blockMessage, formattedRemainTime);
				string buttonOk = ST.Get("buttonOK");
				string buttonCsCenterText = ST.Get("cs");
				UI.ShowMessageBox(title, message, buttonOk, null, buttonCsCenterText, delegate
				{
					SettingsDialog.ProcessOnClickCs();
				}, null, null, delegate
				{
					ExtensionMethods.CallIfNotNull(onCloseCallback);
				});
			}
			else
			{
				int timeLeft = GetIntFromObject(otherInfos["timeleft"]);
				ExtensionMethods.CallIfNotNull(PhoneInterface.authProvider.showReregisterPopupCallback, timeLeft);
			}
			break;
		}
		case -132:
		{
			// The OS string is appended to the resource keys, so each OS needs its own
			// titleForbidUnregisterGem_ and textForbidUnregisterGem_ entries. paid_cash fills {0},
			// and only android gets the askToCs button.
			string oS = PhoneInterface.GetOS();
			int arg = GetIntFromObject(otherInfos["paid_cash"]);
			if (oS == "android")
			{
				string title = ST.Get("titleForbidUnregisterGem_" + oS);
				string message = string.Format(ST.Get("textForbidUnregisterGem_" + oS), arg);
				string buttonCsCenterText = ST.Get("askToCs");
				Action onRightClick = SettingsDialog.ProcessOnClickCs;
				UI.ShowMessageBox(title, message, null, null, buttonCsCenterText, onRightClick);
			}
			else
			{
				UI.ShowMessageBox(ST.Get("titleForbidUnregisterGem_" + oS), string.Format(ST.Get("textForbidUnregisterGem_" + oS), arg));
			}
			break;
		}
		case -711:
			// A message containing CANCEL or cancel counts as a user cancel and just calls
			// onCloseCallback. Anything else is shown as a network auth failure.
			if (otherInfos.ContainsKey("message") && ((otherInfos["message"] as string).Contains("CANCEL") || (otherInfos["message"] as string).Contains("cancel")))
			{
				ExtensionMethods.CallIfNotNull(onCloseCallback);
			}
			else
			{
				UI.ShowMessageBoxST("AuthFailDueToNetwork", null, false, null, delegate
				{
					ExtensionMethods.CallIfNotNull(onCloseCallback);
				});
			}
			break;
		case -999:
			// An inner code of -709 suppresses the dialog, and onCloseCallback is then not called.
			if (otherInfos.ContainsKey("code") && GetIntFromObject(otherInfos["code"]) == -709)
			{
				break;
			}
			DefaultSeltariaErrorHandler(errorCode, errorMsg, onCloseCallback);
			break;
		case -1000:
		case -801:
			// For -1000 and -801 an empty callback is passed, so closing this dialog never quits
			// the application, even when the caller gave null.
			DefaultSeltariaErrorHandler(errorCode, errorMsg, delegate
			{
			});
			break;
		default:
			DefaultSeltariaErrorHandler(errorCode, errorMsg, onCloseCallback);
			break;
		}
	}

	private static void DefaultSeltariaErrorHandler(int errorCode, string errorMsg, Action onCloseCallback)
	{
		// Resource keys use the absolute code: -211 looks up titleSeltariaError211 and
		// textSeltariaError211.
		string titleKey = "titleSeltariaError" + Mathf.Abs(errorCode);
		string key = "textSeltariaError" + Mathf.Abs(errorCode);
		string title = ST.Get(titleKey);
		string message = ST.Get(key);
		// If ST.Get hands back the key unchanged, the SDK's own errorMsg is shown instead.
		message = ((message == key) ? errorMsg : message);
		UI.ShowMessageBox(title, message, null, null, null, null, null, null, delegate
		{
			// A null onCloseCallback makes closing the dialog quit the application. Callers that
			// pass an empty delegate avoid this.
			if (onCloseCallback == null)
			{
				Application.Quit();
			}
			else
			{
				ExtensionMethods.CallIfNotNull(onCloseCallback);
			}
		});
	}

	public virtual void RefreshContacts()
	{
	}

	private string GetKeyForInviteTimestamp(string id)
	{
		// Example: id "abc" is stored under "LITS:abc".
		return "LITS:" + id;
	}

	public void SaveInviteStatus(string id)
	{
		// The timestamp is stored as a decimal string, which AlreadyInvited and
		// RemainInviteAvailableTime parse back with long.Parse.
		UserPrefs.SetString(GetKeyForInviteTimestamp(id), Util.GetJavaScriptTimestamp().ToString());
	}

	public bool AlreadyInvited(string id, float reinviteTimeGapInDays)
	{
		string @string = UserPrefs.GetString(GetKeyForInviteTimestamp(id), string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			return false;
		}
		long timestamp = long.Parse(@string);
		DateTime dateTime = Util.JavaScriptTimestampToDateTime(timestamp);
		DateTime t = dateTime.AddDays(reinviteTimeGapInDays);
		// Example: after an invite on day 0 with a gap of 7, this returns true until SyncUtcNow
		// reaches day 7. With no stored value it returns false.
		if (Util.SyncUtcNow < t)
		{
			return true;
		}
		return false;
	}

	public TimeSpan RemainInviteAvailableTime(string id, float reinviteTimeGapInDays)
	{
		string @string = UserPrefs.GetString(GetKeyForInviteTimestamp(id), string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			return TimeSpan.Zero;
		}
		long timestamp = long.Parse(@string);
		DateTime dateTime = Util.JavaScriptTimestampToDateTime(timestamp);
		DateTime dateTime2 = dateTime.AddDays(reinviteTimeGapInDays);
		DateTime syncUtcNow = Util.SyncUtcNow;
		// Zero is returned both when never invited and once the gap has passed. Example: a 1-day
		// gap saved 6 hours ago leaves 18 hours.
		if (dateTime2 < syncUtcNow)
		{
			return TimeSpan.Zero;
		}
		return dateTime2 - syncUtcNow;
	}

	public bool Authorized()
	{
		// Only the ready status counts. localUserReady and friendsReady still return false.
		return status == Status.ready;
	}

	protected int CalcContactsCRC()
	{
		// Account ids are joined in list order with no separator, so reordering contacts changes
		// the CRC. contacts must be non-null here.
		StringBuilder ret = new StringBuilder();
		contacts.ForEach(delegate(Contact contact)
		{
			ret.Append(contact.GetAccountId());
		});
		return CRC32.Calc(ret.ToString());
	}

	public bool ExistAccountId(string accountId)
	{
		return GetContactByAccountId(accountId) != NullContact;
	}

	public Contact GetContactByAccountId(string accountId)
	{
		// A null or empty id, or a map not yet built, both give NullContact rather than throwing.
		if (string.IsNullOrEmpty(accountId))
		{
			return NullContact;
		}
		if (accountIdToContacts == null)
		{
			return NullContact;
		}
		Contact value;
		return accountIdToContacts.TryGetValue(accountId, out value) ? value : NullContact;
	}

	public abstract bool IsSNSFriend(string accountId);

	public virtual void CopyClipboard(string text)
	{
		// Writes the text to GUIUtility's systemCopyBuffer via reflection, looking it up among
		// static non-public properties.
		Type type = typeof(GUIUtility);
		System.Reflection.PropertyInfo property = type.GetProperty("systemCopyBuffer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		property.SetValue(null, text, null);
	}
}
