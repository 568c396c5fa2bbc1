/*
 * Defines the per-platform native bridge. Each platform subclass must supply the abstract members:
 * store page, screen lock, device id, web page and keyboard height. Language detection, sharing,
 * local notifications and permission checks come with working defaults. GetLanguage is concrete
 * and maps Unity's system language onto LanguageType.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class NativeProvider
{
    public enum PermissionType
    {
        INIT_SDK,
        CAMERA,
        GALLERY,
    }

    public LanguageType GetLanguage()
    {
        // Example: Chinese, ChineseSimplified and ChineseTraditional all return zhtw, while a
        // language with no case, such as French, falls through to en.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                return LanguageType.kr;
            case SystemLanguage.English:
                return LanguageType.en;
            case SystemLanguage.Japanese:
                return LanguageType.ja;
            case SystemLanguage.Thai:
                return LanguageType.th;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.ChineseSimplified:
                return LanguageType.zhtw;
            case SystemLanguage.Vietnamese:
                return LanguageType.vi;
        }

        return LanguageType.en;
    }

    public abstract void ShowStoreDownloadPage();
    public abstract void SetScreenLock(bool setLock, bool applicationPause = false);
    public abstract bool IsScreenLock { get; set; }
    /// <summary>
    /// By default this shows the NotSupportedShare message box instead of sending anything.
    /// </summary>
    public virtual void SendKakaoMsg(string msg, string imgUrl)
    {
        UI.ShowMessageBoxST("NotSupportedShare");
    }

    public abstract string GetDeviceId();
    public abstract void ShowWebPage(string url);

    // 로컬 푸시
    public virtual void InitNotification()
    {

    }
    public virtual void SetNotification(int id, string title, string msg, int delayInMin)
    {

    }
    public virtual void CancelNotifications(List<int> notiIds)
    {

    }

    // 권환 요청 
    public virtual bool CheckPermission(PermissionType permType)
    {
        // The default grants every permission type.
        return true;
    }
    public virtual void RequestPermission(PermissionType permType, Action onGranted, Action onDenied)
    {
        // The default calls onGranted at once and never calls onDenied; the protected inner
        // variant behaves the same way.
        onGranted.CallIfNotNull();
    }
    protected virtual void RequestPermissionInner(PermissionType permType, Action onGranted, Action onDenied)
    {
        onGranted.CallIfNotNull();
    }

    // 키보드
    public abstract int GetKeyboardHeight();
}
