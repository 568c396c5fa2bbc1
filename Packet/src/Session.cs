using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

// The connection to the game server: its config, the login state, and the background packets.
public class Session : MonoSingleton<Session>
{
	/// <summary>
	/// The first heartbeat goes out one full interval after Start, not at once.
	/// </summary>
	private const float HEART_BEAT_INTERVAL_SECS = 60f;

	// a device clock that moved this far from the real elapsed time is re-synchronised
	private const double CLIENT_TIME_TOLERANCE_SECS = 60;

	// The service part of the config: {"zone":..., "guestLoginEnabled":..., "shopEnabled":..., "couponEnabled":..., "checkSeltariaVersion":...}
	public class ServiceInfo
	{
		public string zone;
		public bool guestLoginEnabled;
		public bool shopEnabled;
		public bool couponEnabled;
		public bool checkSeltariaVersion;

		public bool IsGuestLoginEnabled()
		{
			return guestLoginEnabled;
		}

		public bool IsShopEnabled()
		{
			return shopEnabled;
		}

		public bool IsCouponEnabled()
		{
			return couponEnabled;
		}

		public bool IsCheckSeltariaVersion()
		{
			return checkSeltariaVersion;
		}
	}

	// The server part of the config: {"apiUrl":..., "assetBundleUrl":..., "maintenanceAllowedAccountIds":[...]}
	public class Config
	{
		public string apiUrl;
		public string assetBundleUrl;
		public List<string> maintenanceAllowedAccountIds = new List<string>();

		public bool GetAllowedMaintenanceServerEnter(string accountId)
		{
			return maintenanceAllowedAccountIds.Contains(accountId);
		}
	}

	private ServiceInfo serviceInfo;
	private Config config;

	private DateTime timeCheckedUtc;
	private Stopwatch sinceTimeChecked;

	public bool isLoggedIn { get; set; }

	public string sessionId { get; set; }

	// json: one flat object holding both parts
	public void LoadConfig(string json)
	{
		// Both parts are read from the same flat object, and each type picks out only its own
		// fields.
		serviceInfo = JsonMapper.Deserialize<ServiceInfo>(json);
		config = JsonMapper.Deserialize<Config>(json);
	}

	public ServiceInfo GetServiceInfo()
	{
		return serviceInfo;
	}

	public Config GetConfig()
	{
		return config;
	}

	// Asks the server for its time again when the device clock was moved since the last check.
	public void EnsureClientTimeCorrect()
	{
		// While logged out nothing is measured, and the baseline is not set either.
		if (!isLoggedIn)
		{
			return;
		}
		if (sinceTimeChecked != null)
		{
			// Wall-clock time minus steady time since the last check. Example: 10 min later with
			// the clock set 5 min ahead gives 900 s - 600 s = 300 s, which is over 60 s and so
			// triggers a sync.
			double drift = ((DateTime.UtcNow - timeCheckedUtc) - sinceTimeChecked.Elapsed).TotalSeconds;
			if (Math.Abs(drift) <= CLIENT_TIME_TOLERANCE_SECS)
			{
				return;
			}
			new Packet.TimeSyncCheck().Send();
		}
		// The first call only sets the baseline. After a sync the baseline restarts, so the same
		// jump is not reported twice.
		timeCheckedUtc = DateTime.UtcNow;
		sinceTimeChecked = Stopwatch.StartNew();
	}

	IEnumerator Start()
	{
		while (true)
		{
			yield return Util.WaitForSecondsRealtime(HEART_BEAT_INTERVAL_SECS);
			if (isLoggedIn)
			{
				new Packet.HeartBeat().Send();
			}
		}
	}

	void OnApplicationFocus(bool focusStatus)
	{
		if (isLoggedIn)
		{
			new Packet.ApplicationFocus(focusStatus).Send();
		}
	}
}
