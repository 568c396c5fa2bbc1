/*
 * Implements authentication on top of an external SDK singleton. It initializes the SDK, logs in
 * automatically or by a chosen login type, logs out, and exposes terms, push and notice settings.
 * Each successful login path calls OnPlatformLoginSuccess, which stores uid, token and profile.
 * That method then starts ProcessAfterLogin as a coroutine, which fetches the friend lists and
 * builds the contact lists and account-id dictionary. Status moves from logoff through logon,
 * localUserReady and friendsReady to ready, and localUser returns real data only from
 * localUserReady on. The chosen login type is kept in PlayerPrefs, so later sessions and
 * unregister cancellation reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Seltaria;

public class SeltariaAuthProvider : AuthProvider
{
    string loginTypeKey = "loginTypeKey";  // 로그인 과정에서 쓰일 loginType, 2번째 이후 접속할 때도 사용됨
    /// <summary>
    /// Parses the stored name. A missing key falls back to Debug, and a stored string that is not a
    /// LoginType member also yields Debug.
    /// </summary>
    LoginType loginType     // 로그인 과정에서 쓰일 loginType, 2번째 이후 접속할 때도 사용됨
    {
        get
        {
            try
            {
                return (LoginType)System.Enum.Parse(typeof(LoginType), PlayerPrefs.GetString(this.loginTypeKey, LoginType.Debug.ToString()));
            }
            catch (System.Exception)
            {
                return LoginType.Debug;
            }
        }
        set { PlayerPrefs.SetString(this.loginTypeKey, value.ToString()); }
    }

    int uid;
    string kakaoid;
    string nickname;
    string profile_img_url;

    System.Action showLoginButtonCallback;
    System.Action onAutoLoginSuccessCallback;
    System.Action onLoginSuccessCallback;

    public override Status status { get; protected set; }

    Contact _localUser;
    public override Contact localUser
    {
        get
        {
            // Relies on Status enum ordering: before localUserReady (for example at logon)
            // NullContact is returned. After that the contact is built once and cached until
            // OnPlatformLoginSuccess clears _localUser.
            if (status < Status.localUserReady) return NullContact;
            if (_localUser == null)
            {
                _localUser = new Contact()
                {
                    authType = AuthType.seltaria,
                    id = uid.ToString(),
                    name = nickname,
                    photoURL = profile_img_url,
                    messageBlocked = false,
                    kakaoId = kakaoid,
                    loginType = loginType
                };
            }
            return _localUser;
        }
        // The setter ignores assignments; the value comes only from the cached fields.
        protected set { }
    }
    public override int timestamp { get; protected set; }
    public override string authToken { get; protected set; }

    public override List<Contact> contacts { get; protected set; }
    public override List<Contact> unplayedContacts { get; protected set; }
    protected override Dictionary<string, Contact> accountIdToContacts { get; set; }
    public override int contactsCRC { get; protected set; }

    public override void Initialize(string zone)
    {
        // If InitSDK reports failure, no further setup runs and an exception is thrown.
        if (SeltariaSDK.Instance.InitSDK())
        {
            SeltariaSDK.Instance.Kakao.InitKakao_v3(string.Empty, string.Empty); 
            // Any zone other than real switches the SDK to test mode.
            if (Session.instance.GetServiceInfo().zone != "real")
                SeltariaSDK.Instance.SetTestMode();
            
            // Appsflyer로 어트리뷰션 정보를 서버로 보내기 전에 GameLaunched() 호출. 서버에서 반드시 GameLaunched 이후에 확인하므로 다른 장소로 옮기지 말 것.
            SeltariaSDK.Instance.GameLaunched();
        }
        else
            throw new System.Exception("[ERROR] can't init seltaria sdk!!");
    }

    public override void PrepareLogin(System.Action showLoginButtonCallback, Action<int> showReregisterPopupCallback, System.Action onAutoLoginSuccessCallback)
    {
        this.showLoginButtonCallback = showLoginButtonCallback;
        this.showReregisterPopupCallback = showReregisterPopupCallback;
        this.onAutoLoginSuccessCallback = onAutoLoginSuccessCallback;

        // The callbacks must be stored before _PrepareLogin runs, because the SDK result handlers
        // read these fields.
        this._PrepareLogin();
    }

    void _PrepareLogin()
    {
        // Status drops to logoff before any attempt, so localUser returns NullContact until a
        // login succeeds.
        status = Status.logoff;

        viewer.stateText = ST.Get("checkForAutoLogin");  
        // 기존 계정으로 자동로그인 시도 (기존 계정이 없으면 자동로그인지 되지 않음)
        if (SeltariaSDK.Instance.IsEnableAutoLogin)
        {
            SeltariaSDK.Instance.TryAutoLogin(
                (int uid, int timestamp, string authToken, Dictionary<string, object> otherInfos) =>
                {
                    OnPlatformLoginSuccess(uid, timestamp, authToken, otherInfos, onAutoLoginSuccessCallback);
                },
                (int errorCode, string errorMsg, Dictionary<string, object> otherInfos) =>
                {
                    // Error code -124 leads to showing the login button; every other error goes to
                    // OnSDKFailure.
                    if (errorCode == -124)
                        showLoginButtonCallback.CallIfNotNull();
                    else
                        OnSDKFailure(errorCode, errorMsg, otherInfos, true);
                }
            );
        }
        // 처음 시작하는거면 바로 로그인버튼 띄우기
        else
            showLoginButtonCallback.CallIfNotNull();
    }

    public override void Logout(Action<bool> LogoutCompleteCallback = null)
    {
        // Guest logout is local and synchronous: the stored guest info is removed permanently,
        // then base logout and AfterLogout run immediately.
        if (SeltariaSDK.Instance.IsGuest)
        {
            SeltariaSDK.Instance.RemoveGuestInfoPermanently();
            base.Logout();
            AfterLogout(LogoutCompleteCallback);
        }
        else
        {
            // For other accounts the SDK logout is asynchronous. Base logout runs only on success,
            // and if the session is still logged in, AfterLogout waits for the server Logout
            // packet's response. On failure a dialog is shown and status is left unchanged.
            SeltariaSDK.Instance.Logout(
                () =>
                {
                    base.Logout();
                    if (Session.instance.isLoggedIn)
                    {
                        new Packet.Logout().Send(r =>
                            {
                                AfterLogout(LogoutCompleteCallback);
                            });
                    }
                    else
                    {
                        AfterLogout(LogoutCompleteCallback);
                    }
                },
                OnSDKFailureShowDialog
            );
        }
    }

    void AfterLogout(Action<bool> LogoutCompleteCallback = null)
    {
        // Resets status to none and wipes the local login info and stored terms, then reports
        // completion with true.
        status = Status.none;
        SeltariaSDK.Instance.ClearLocalLoginInfo();
        SeltariaSDK.Instance.RemoveTermsPermanently();    // 약관 정보 제거

        LogoutCompleteCallback.CallIfNotNull(true);
    }

    public override void CancelUnregister(Action cancelUnregisterCompleteCallback = null)
    {
        // Uses the persisted loginType. Only Kakao and Guest resolve, so the Debug fallback makes
        // GetAuthInfoByLoginType throw.
        AuthInfo authInfo = GetAuthInfoByLoginType(loginType);
        SeltariaSDK.Instance.LoginCancelUnregister(authInfo,
            (int uid, int timestamp, string authTocket, Dictionary<string, object> otherInfos) =>
            {
                OnPlatformLoginSuccess(uid, timestamp, authTocket, otherInfos, cancelUnregisterCompleteCallback);
            },
            (int errorCode, string errorMsg, Dictionary<string, object> otherInfos) =>
            {
                OnSDKFailure(errorCode, errorMsg, otherInfos, true, showLoginButtonCallback);
            }
        );
    }

    public override void Login(LoginType loginType, Action callback)
    {
        this.onLoginSuccessCallback = callback;
        this.ProcessLogin(loginType);
    }

    void ProcessLogin(LoginType loginType)
    {
        viewer.stateText = ST.Get("loginWithKakao");

        {
            // The type is persisted before the SDK call, so it is saved even if this attempt
            // fails.
            this.loginType = loginType;
            AuthInfo authInfo = GetAuthInfoByLoginType(loginType);
            SeltariaSDK.Instance.Login(false, authInfo,
                (int uid, int timestamp, string authTocket, Dictionary<string, object> otherInfos) =>
                {
                    OnPlatformLoginSuccess(uid, timestamp, authTocket, otherInfos, onLoginSuccessCallback);
                },
                (int errorCode, string errorMsg, Dictionary<string, object> otherInfos) =>
                {
                    OnSDKFailure(errorCode, errorMsg, otherInfos, true, showLoginButtonCallback);
                }
                );
        }
    }

    AuthInfo GetAuthInfoByLoginType(LoginType loginType)
    {
        AuthInfo authInfo = null;
        // Any type besides Kakao and Guest throws rather than returning null.
        switch (loginType)
        {
            case LoginType.Kakao:
                authInfo = new AuthInfo().setKakao();
                break;

            case LoginType.Guest:
                authInfo = new AuthInfo().setGuest();
                break;

            default:
                throw new System.Exception("undefined loginType = " + loginType);
        }
        return authInfo;
    }

    long GetLongFromObject(object obj)
    {
        Type type = obj.GetType();
        // Accepts a boxed long, a boxed int or a numeric string; for example "12345" gives 12345L.
        // Any other type throws, as does a non-numeric string through long.Parse.
        if (obj is long)
        {
            return (long)obj;
        }
        else if (obj is int)
        {
            return (int)obj;
        }
        else if (obj is string)
        {
            return long.Parse((string)obj);
        }
        else
        {
            throw new System.Exception("undefined type = " + type);
        }
    }

    private void OnPlatformLoginSuccess(int uid, int timestamp, string authToken, Dictionary<string, object> otherInfos, System.Action callback)
    {
        if (otherInfos != null)
        {
            foreach (var temp in otherInfos)
            {
            }
        }

        viewer.stateText = ST.Get("loginWithKakaoSuccess");

        this.status = Status.logon;
        this.uid = uid;
        this.authToken = authToken;
        this.timestamp = timestamp;
        // Clearing the cached contact and profile fields keeps a previous account's values out of
        // this login's localUser.
        this._localUser = null;
        this.kakaoid = this.nickname = this.profile_img_url = null;

        // 유저 정보 파싱
        if (otherInfos.ContainsKey("userinfo"))
        {
            var userinfo = (Dictionary<string, object>)otherInfos["userinfo"];
            // When userinfo is present, player_id is required; nickname and profile_image_url are
            // optional and stay null if absent.
            this.kakaoid = GetLongFromObject(userinfo["player_id"]).ToString();

            if (userinfo.ContainsKey("nickname"))
                this.nickname = (string)userinfo["nickname"];
            if (userinfo.ContainsKey("profile_image_url"))
                this.profile_img_url = (string)userinfo["profile_image_url"];
        }

        // From this point localUser builds its contact from the fields set above.
        status = Status.localUserReady;

        viewer.stateText = ST.Get("afterLogin");

        // The friend fetch runs as a coroutine on GlobalSingleton, so this SDK callback returns
        // without waiting for it.
        GlobalSingleton.instance.StartCoroutine(ProcessAfterLogin(callback));
    }

    IEnumerator ProcessAfterLogin(System.Action callback)
    {
        // Friends are fetched only when the local user has a non-empty name; otherwise contacts
        // are built from the friend lists already held.
        if (!this.localUser.name.IsNullOrEmpty())
        {
            yield return this.GetKakaoFriends();
        }
        status = Status.friendsReady;
        _BuildContacts();

        // The caller's callback fires only after contacts are built and status reaches ready.
        status = Status.ready;
        callback.CallIfNotNull();
    }

    void _BuildContacts()
    {
        // New collections are created on each call, so contacts from an earlier login are dropped.
        // App friends go to contacts and non-app friends to unplayedContacts, and both feed the
        // same account-id dictionary.
        this.contacts = new List<Contact>();
        this.unplayedContacts = new List<Contact>();
        this.accountIdToContacts = new Dictionary<string, Contact>();

        FillContactsFromKakao(this.contacts, kakaoAppFriends);
        FillContactsFromKakao(this.unplayedContacts, kakaoNonAppFriends);

        // The CRC is computed only after both lists are filled.
        int crc = CalcContactsCRC();

        this.contactsCRC = crc;
    }

    void FillContactsFromKakao(List<Contact> targetContacts, List<object> kakaoFriendList)
    {
        if (kakaoFriendList.IsNullOrEmpty()) return;

        foreach (object tempFriendInfo in kakaoFriendList)
        {
            Contact contact = NewContactFromKaKao(tempFriendInfo);

            targetContacts.Add(contact);

            // Only friends with an id are indexed; a later friend with the same account id
            // overwrites the earlier entry.
            if (!string.IsNullOrEmpty(contact.id))
                this.accountIdToContacts[contact.GetAccountId()] = contact;
        }
    }

    Contact NewContactFromKaKao(object friendInfo)
    {
        Dictionary<string, object> data = (Dictionary<string, object>)friendInfo;
        Contact contact = new Contact();

        contact.authType = AuthType.seltaria;

        int paticUid = -1;
        // game_user_id is optional. When it is absent, paticUid stays -1 and id is not assigned,
        // so the friend is listed but not indexed by account id.
        if (data.ContainsKey("game_user_id")) paticUid = (int)GetLongFromObject(data["game_user_id"]);
        // nil is ok
        if (paticUid != -1) contact.id = paticUid.ToString();
        if (data.ContainsKey("profile_image_url")) contact.photoURL = (string)data["profile_image_url"];
        // user_id and nickname are read without a key check, so both keys must be present. When
        // both msg_blocked and message_blocked exist, msg_blocked wins.
        contact.kakaoId = (string)data["user_id"];
        contact.name = (string)data["nickname"];

        // msg_blocked를 사용하던 옛 버전과의 호환성을 유지하기 위해
        if (data.ContainsKey("msg_blocked")) contact.messageBlocked = (bool)data["msg_blocked"];
        else if (data.ContainsKey("message_blocked")) contact.messageBlocked = (bool)data["message_blocked"];

        return contact;
    }

    List<object> kakaoAppFriends, kakaoNonAppFriends;
    Yieldable GetKakaoFriends()
    {
        // The request is completed with Set(true, true) on success, on an SDK error and on a
        // thrown exception. On failure the previously held friend lists are kept.
        var ar = new AsyncRequest<bool>();

        try
        {
            SeltariaSDK.Instance.Kakao.GetFriends(
                (List<object> appFriends, List<object> nonAppFriends) =>
                {
                    this.kakaoAppFriends = appFriends;
                    this.kakaoNonAppFriends = nonAppFriends;

                    ar.Set(true, true);
                },
                (int errorCode, string errorMsg, Dictionary<string, object> otherInfos) =>
                {
                    OnSDKFailureShowDialog(errorCode, errorMsg, otherInfos);
                    ar.Set(true, true);
                }
            );
        }
        catch (Exception)
        {
            ar.Set(true, true);
        }

        return ar;
    }

    public override void EnablePushNotification(bool trueOrFalse, System.Action enablePushNotificationCompleteCallback = null)
    {
        // Sets the SDK flag, then calls the callback right away; night push below follows the same
        // pattern.
        SeltariaSDK.Instance.PushServiceEnabled = trueOrFalse;

        enablePushNotificationCompleteCallback.CallIfNotNull();
    }

    public override void EnableNightPushNotification(bool trueOrFalse, System.Action enableNightPushNotificationCompleteCallback = null)
    {
        SeltariaSDK.Instance.AllowedNightPush = trueOrFalse;

        enableNightPushNotificationCompleteCallback.CallIfNotNull();
    }

    public override void SendPush(List<string> targets, string message, System.Action sendPushCompleteCallback = null)
    {
        // Nothing is sent; only the completion callback is invoked.
        sendPushCompleteCallback.CallIfNotNull();
    }

    public override void ShowNotice()
    {
        SeltariaSDK.Instance.ShowNoticeView("onLogin", false);
    }

    public override void ShowTerms(System.Action onSuccess, System.Action onDisagreed)
    {
        // When terms are not yet agreed, the SDK supplies the texts and links, and TermsDialog
        // decides between onSuccess and onDisagreed; its Init takes both texts before both links.
        // When terms are already agreed, onSuccess runs at once.
        if (!SeltariaSDK.Instance.TermsAgreed)
        {
            SeltariaSDK.Instance.CheckTerms(
                (string termsOfServicce, string termsOfServiceLink, string privacyPolicy, string privacyPolicyLink) =>
                {
                    UI.Appear<TermsDialog>(p => p.Init(termsOfServicce, privacyPolicy, termsOfServiceLink, privacyPolicyLink, onSuccess, onDisagreed));
                },
                OnSDKFailureShowDialog
            );
        }
        else
        {
            onSuccess.CallIfNotNull();
        }
    }

    public override bool IsTermsAgreed()
    {
        return SeltariaSDK.Instance.TermsAgreed;
    }

    public override bool IsSNSFriend(string accountId)
    {
        // Example: "seltaria:42" gives uid 42, and only contacts (app friends, not
        // unplayedContacts) are scanned for an id that parses to 42. An id without the prefix
        // gives -1, so the method returns false.
        int uid = GetUidFromAccountId(accountId);
        if(uid < 0)
            return false;
        
        bool isFriend = false;
        foreach (var c in contacts)
        {
            if (!string.IsNullOrEmpty(c.id) && uid == int.Parse(c.id))
            {
                isFriend = true;
                break;
            }
        }
        
        return isFriend;
    }

    int GetUidFromAccountId(string accountId)
    {
        // Keeps everything after the first colon: for "seltaria:42", IndexOf returns 8 and
        // Substring(9) is "42".
        if (!accountId.StartsWith("seltaria"))
            return -1;

        return int.Parse(accountId.Substring(accountId.IndexOf(":") + 1));
    }
}
