/*
 * Runs the start scene: it fixes frame rate, vsync and quality, reads the CDN address from the
 * defaultInfo resource, downloads the server config and gathers local debug configs from
 * Resources. OnGUI waits until the download returns text. Release builds then start at once with
 * that config, while debug builds draw a button per config plus option toggles and system info.
 * StartGame runs once per session, disables this component and asks for the SDK permission before
 * the login panel appears. ProcessLogout tears the session down and calls StartGame again in
 * relogin mode with the same config.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

public class MainScene : SceneBase
{
	public enum BuildType
	{
		Local, Global
	}

	public class ConfigInfo
	{
		public ConfigInfo(string name, string json)
		{
			this.name = name;
			this.json = json;
		}

		public string name;
		public string json;
	}

	private List<ConfigInfo> debugConfigInfos = new List<ConfigInfo>();
	private string configJson;
	/// <summary>
	/// Replaced in Start by the cdnUrl entry of defaultInfo before the download begins.
	/// </summary>
	private string configURL = "http://203.0.113.10:22010/download/config.txt";
	/// <summary>
	/// Counts DrawSystemInfo calls and is shown in its first line.
	/// </summary>
	private static int tick = 0;
	/// <summary>
	/// Scale factors against a 1080 by 1920 layout; a 540-pixel-wide screen gives 0.5, halving
	/// fonts and widths.
	/// </summary>
	private float widthRatio = 1;
	private float heightRatio = 1;
	private bool highQuality = true;
	public static BuildType buildType = BuildType.Local;

	private const int highQualityLevel = 3;

	protected override void Start()
	{
		base.Start();

		widthRatio = Screen.width / 1080f;
		heightRatio = Screen.height / 1920f;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.SetQualityLevel(highQualityLevel);
		// vSyncCount 2 presents every second refresh, which is 30 fps on a 60 Hz display; the
		// frame-rate toggle in DrawOptions switches between this pair and 60 with vSyncCount 1.
		Application.targetFrameRate = 30;
		QualitySettings.vSyncCount = 2;

		TextAsset configDefaltTxt = Resources.Load("defaultInfo") as TextAsset;
		var configMap = JsonMapper.Deserialize<Map<string>>(configDefaltTxt.text);
		configURL = configMap["cdnUrl"];
		// The config download runs as a coroutine, and nothing is drawn or started until it sets
		// configJson.
		StartCoroutine( GetConfigFromCDN() );

		UnityEngine.Object[] configs = Resources.LoadAll("Config");
		foreach (var config in configs)
		{
			// Each TextAsset under Resources/Config becomes a debug button named after the asset.
			debugConfigInfos.Add(new ConfigInfo(config.name, (config as TextAsset).text));
		}

		InitSingletons();
	}

	private void InitSingletons()
	{
		// Reads each singleton instance once at startup.
		var disconnectionHandler = DisconnectionHandler.instance;
		var phoneInterface = PhoneInterface.instance;
		var errorHandler = ErrorHandler.instance;
	}

	private IEnumerator GetConfigFromCDN()
	{
	    string url = configURL;
	    W3 w3 = new W3( url, null, null, true, true, true, "NotAvailableCDN" );
		yield return w3;

        string configKey = "__Config__";
        configJson = w3.text;

		// An empty response leaves PlayerPrefs untouched and adds no Real Server button, and OnGUI
		// keeps returning early.
		if( !String.IsNullOrEmpty( configJson ) )
		{
			// The last non-empty config is kept in PlayerPrefs under __Config__.
			PlayerPrefs.SetString( configKey, configJson );
			debugConfigInfos.Add( new ConfigInfo( "* Real Server *", configJson ) );
		}
	}

	private void DrawSystemInfo(int y)
	{
		StringBuilder bld = new StringBuilder( "Tick : " + tick++ );
		var type = typeof( SystemInfo );
		// Lists every public static property of SystemInfo by reflection, one name : value line
		// each.
		foreach( var prop in type.GetProperties( System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public ) )
		{
			bld.AppendLine();
			bld.Append( prop.Name );
			bld.Append( " : " );
			bld.Append( prop.GetValue( null, null ) );
		}

		GUI.color = new Color( 0, 0, 1, 1 );
		GUI.Label( new Rect( 0, y, 500, 1000 ), bld.ToString() );
	}

	private string onoff(bool v)
	{
		return v ? "ON" : "off";
	}

	private void DrawOptions(int y)
	{
		int btnHeight = (int)(110 * heightRatio);

		GUIStyle guiStyle = new GUIStyle( GUI.skin.button );
		guiStyle.fontSize = (int)( 50 * widthRatio );
		guiStyle.fontStyle = FontStyle.Bold;
		guiStyle.normal.textColor = Color.yellow;
		float width = 1080 * widthRatio;

		// Buttons stack downwards, each advancing y by btnHeight, and each flips one setting.
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "SimulateABInEditor : " + onoff( GlobalSingleton.simulateAssetBundleInEditor ), guiStyle ) )
		{
			GlobalSingleton.simulateAssetBundleInEditor = !GlobalSingleton.simulateAssetBundleInEditor;
		}
		y += btnHeight;
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "has rim : " + onoff( GlobalSingleton.hasRim ), guiStyle ) )
		{
			GlobalSingleton.hasRim = !GlobalSingleton.hasRim;
		}
		y += btnHeight;
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "has alphatest : " + onoff( GlobalSingleton.hasAlphaTest ), guiStyle ) )
		{
			GlobalSingleton.hasAlphaTest = !GlobalSingleton.hasAlphaTest;
		}

		y += btnHeight;
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "high quality: " + onoff( highQuality ), guiStyle ) )
		{
			highQuality = !highQuality;
			QualitySettings.SetQualityLevel( highQuality ? highQualityLevel : 0 );
		}

		y += btnHeight;
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "springbone: " + onoff( GlobalSingleton.springBoneEnabled ), guiStyle ) )
		{
			GlobalSingleton.springBoneEnabled = !GlobalSingleton.springBoneEnabled;
		}

		y += btnHeight;
		if( GUI.Button( new Rect( 0, y, width, btnHeight ), "Lia As HD : " + onoff( GlobalSingleton.useHDLia ), guiStyle ) )
		{
			GlobalSingleton.useHDLia = !GlobalSingleton.useHDLia;
		}
		
		y += btnHeight;
		// The label shows ON while the target is anything but 60.
		if (GUI.Button( new Rect(0, y, width, btnHeight), "frame Rate Down : " + onoff( Application.targetFrameRate != 60 ), guiStyle))
		{
			if(Application.targetFrameRate == 60)
			{
				Application.targetFrameRate = 30;
				QualitySettings.vSyncCount = 2;
			}
			else
			{
				Application.targetFrameRate = 60;
				QualitySettings.vSyncCount = 1;
			}
		}

		y += btnHeight;
		if (GUI.Button(new Rect(0, y, width, btnHeight), "Asset Cache Clear", guiStyle))
		{
			Caching.CleanCache();
		}

		y += btnHeight;
		// The last row is split into two half-width buttons.
		if( GUI.Button( new Rect( 0, y, width / 2, btnHeight ), "Debug Auth : " + onoff( GlobalSingleton.debugAuthEnabled ), guiStyle ) )
		{
			GlobalSingleton.debugAuthEnabled = !GlobalSingleton.debugAuthEnabled;
		}
		if( GUI.Button( new Rect( width / 2, y, width / 2, btnHeight ), "Global Build : " + onoff( buildType == BuildType.Global ), guiStyle ) )
		{
			buildType = buildType == BuildType.Global ? BuildType.Local : BuildType.Global;
		}
	}
	
	void OnGUI()
	{
		if( String.IsNullOrEmpty( configJson ) )
		{
			return;
		}
		
		
		// Release builds skip the menu and start with the downloaded config.
		if( !Debug.isDebugBuild )
		{
			StartGame( configJson );
			return;
		}

		GUIStyle guiStyle = new GUIStyle( GUI.skin.button );
		guiStyle.fontSize = (int)(60 * widthRatio);
		guiStyle.fontStyle = FontStyle.Bold;
		int width = (int)( 500 * widthRatio );
		int height = (int)( 100 * heightRatio );

		int columnCount = 6;
		int index = 0;
		foreach( ConfigInfo item in debugConfigInfos )
		{
			// Buttons fill column by column, six per column: index 7 lands in row 1 of column 1,
			// and each step is one button plus 10 pixels.
			int ix = index % columnCount;
			int iy = index / columnCount;
			if(GUI.Button(new Rect((width+10)*iy, ix*(height + 10), width, height), item.name, guiStyle))
			{
				StartGame( item.json );
			}
			index++;
		}

		// Options start below the six config rows plus a scaled 200-pixel gap, and system info is
		// drawn at the top of that gap.
		DrawOptions((int)(columnCount * (height + 10) + 200 * heightRatio));
		DrawSystemInfo( columnCount * ( height + 10 ) );
	}

	private bool alreadyStart = false;
	private string loadedConfigJson = null;

	private void StartGame( string configJson, bool isRelogin = false )
	{
		// Stops repeated StartGame calls, since OnGUI can run several times per frame before
		// enabled takes effect.
		if(alreadyStart)
		{
			return;
		}

		alreadyStart = true;
		enabled = false; // 더 이상 OnGUI가 호출되지 않도록 함

		// Kept so ProcessLogout can restart with the same config.
		loadedConfigJson = configJson;

		Session.instance.LoadConfig( configJson );
		GameData.GameSettings.Init();

		if( isRelogin )
		{
			// Relogin skips the permission request and swaps straight to a LoginPanel initialised
			// with true.
			UI.DisappearTo<LoginPanel>( p => { p.Init( true ); }, null, true );
		}
		else
		{
			PhoneInterface.SetAuthProviderNormal();

			// If permission is denied, a message box is shown and the app quits from its callback.
			PhoneInterface.nativeProvider.RequestPermission( NativeProvider.PermissionType.INIT_SDK, () => StartGameAfterPermission(), () =>
			{
				UI.ShowMessageBoxST( "NoPermissionToStart", null, false, null, b => { Application.Quit(); } );
			} );
		}
	}

	private void StartGameAfterPermission()
	{
		PhoneInterface.nativeProvider.InitNotification();
		PhoneInterface.authProvider.Initialize( Session.instance.GetServiceInfo().zone );

		UI.Appear<LoginPanel>( null );
	}

	// 실제로 Logout 하는 Command 메소드는 SessionCommand.cs 에 있음
	public void ProcessLogout()
	{
		// Cleared first so the StartGame call at the end is not ignored; enabled stays false, so
		// the debug menu does not return.
		alreadyStart = false;
		AvatarManager.instance.Clear();
		GameData.instance.Clear();

		var gameObjects = FindObjectsOfType(typeof( GameObject ) );
		foreach( var item in gameObjects )
		{
			var gameObject = item as GameObject;
			// IndexOf == 0 means the name starts with DisposableAtWill.
			if( gameObject.name.IndexOf( "DisposableAtWill" ) == 0 )
			{
				DestroyImmediate( gameObject );
			}
		}

		TcpServer.Disconnect();

		StartGame( loadedConfigJson, true );
	}
}
