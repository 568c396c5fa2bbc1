/*
 * Windows NativeProvider: opens pages via Application.OpenURL, stubs native features, and keeps a
 * device id in PlayerPrefs.
 */
using System;
using UnityEngine;

public class WindowsNativeProvider :NativeProvider
{
	public override void ShowWebPage(string url)
	{
		Application.OpenURL(url);
	}

	private static readonly string UID_Key = "UID:GUEST";
	
	public override string GetDeviceId()
	{
		try
		{
			// The first call stores a new 32-hex-digit GUID, so later calls return the same id;
			// any exception gives an empty string.
			var ret = PlayerPrefs.GetString(UID_Key);
			if(string.IsNullOrEmpty(ret)){
				ret = System.Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(UID_Key, ret);
			}
			return ret;
		}catch(Exception){
			return string.Empty;
		}
	}
	
	public override void ShowStoreDownloadPage()
	{ 
			
	}
	
	public override bool IsScreenLock{get;set;}
	public override void SetScreenLock(bool setLock, bool applicationPause = false) { }
	public override int GetKeyboardHeight() { return 0; }
}
