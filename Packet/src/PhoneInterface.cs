/*
 * Keeps the app's provider instances in static fields and runs a Unity singleton component that
 * wires them up and keeps contacts fresh. Init calls SetAuthProviderNormal, which creates every
 * provider except the analytics one; Start picks that one up from AnalyticsProvider.instance. The
 * static helpers forward to nativeProvider, so SetAuthProviderNormal must have run before they are
 * called. Start and OnApplicationFocus refresh the auth provider's contacts while the session is
 * logged in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CTouchPosByNative
{
    public float x;
    public float y;
}

public class PhoneInterface : MonoSingleton<PhoneInterface>
{
    public static NativeProvider nativeProvider;
    public static AuthProvider authProvider;
    public static BillingProvider billingProvider;
    public static LogProvider logProvider;
    public static AnalyticsProvider analyzerProvider;
    public static PNProvider pnProvider;
    public static AppsflyerProvider afProvider;
    public static SNSProvider snsProvider;

    public static void SetAuthProviderNormal()
    {
        // The native provider is the Android one here, whatever the runtime platform.
        nativeProvider = new AndroidNativeProvider();

        // The debug auth and fake billing pair is used only when both conditions hold; otherwise
        // the production pair is created.
        if (Debug.isDebugBuild && GlobalSingleton.debugAuthEnabled)
        {
            authProvider = new WindowsAuthProvider();
            billingProvider = new FakeBillingProvider();
        }
        else
        {
            authProvider = new SeltariaAuthProvider();
            billingProvider = new DefaultBillingProvider();
        }

        logProvider = new FirebaseLogProvider();
        pnProvider = new FakePNProvider();
        afProvider = new AndroidAppsflyerProvider();
        snsProvider = new SNSProvider();
    }

    public override void Init()
    {
        SetAuthProviderNormal();
        PhoneInterface.instance.name = "PhoneInterface";
    }

    // 주기적으로 유저 정보 갱신(시간이 과하게 걸림)
    IEnumerator Start()
    {
        analyzerProvider = AnalyticsProvider.instance;

        // Loops for the component's lifetime. Each pass waits 600 real-time seconds, so time
        // scaling or a paused game clock does not stretch the interval.
        while (true)
        {
            yield return Util.WaitForSecondsRealtime(600f);
            if (Session.instance.isLoggedIn) authProvider.RefreshContacts();
        }
    }

    // 인게임 상태로 돌아왔을때 정보 갱신
    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && Session.instance.isLoggedIn)
        {
            authProvider.RefreshContacts();
        }
    }

    public static string GetOS()
    {
        // Example: the macOS editor reports ios, while the Windows editor and any unlisted
        // platform fall to the default and report android.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                return "ios";
            case RuntimePlatform.WindowsPlayer:
                return "standalonewindows";
            default:
                return "android";
        }
    }

    public static string GetMarketType()
    {
        string os = GetOS();
        // Any result other than ios, including standalonewindows, maps to GOOG.
        if (os == "ios")
            return "APPL";
        else
            return "GOOG";
    }

    public static int GetSystemMemorySize()
    {
        return SystemInfo.systemMemorySize;
    }

    public static void ShowWebPage(string url)
    {
        nativeProvider.ShowWebPage(url);
    }

    public static string GetDeviceId()
    {
        return nativeProvider.GetDeviceId();
    }

    public static LanguageType GetLanguage()
    {
        if (nativeProvider == null) return LanguageType.kr;     // this value could be missed when adhoc launcher is playing.
        return nativeProvider.GetLanguage();
    }

    static string LANG_KEY = "langKey";

    public static void SaveSelectedLang(LanguageType lang)
    {
        PlayerPrefs.SetString(LANG_KEY, lang.ToString());
    }

    public static LanguageType GetSelectedLang()
    {
        // Local builds always use kr. Otherwise the stored value is read, defaulting to the system
        // language name when nothing is saved. A stored string that is not a LanguageType member
        // makes Enum.Parse throw, and the method returns kr.
        if (MainScene.buildType == MainScene.BuildType.Local) return LanguageType.kr;
        var savedLang = PlayerPrefs.GetString(LANG_KEY, GetLanguage().ToString());
        try
        {
            var lang = (LanguageType)System.Enum.Parse(typeof(LanguageType), savedLang);
            return lang;
        }
        catch { return LanguageType.kr; }
    }

    public static void ShowStoreDownloadPage()
    {
        nativeProvider.ShowStoreDownloadPage();
    }

    public static void SetScreenLock(bool setLock, bool applicationPause = false)
    {
        nativeProvider.SetScreenLock(setLock, applicationPause);
    }

    public static bool IsScreenLock
    {
        get
        {
            return nativeProvider.IsScreenLock;
        }
    }

    public static int GetKeyboardHeight()
    {
        return nativeProvider.GetKeyboardHeight();
    }
}
