/*
 * Settings modal with three tabs: notification options, sound volumes, and account info. Its
 * controls read from and write to GameData.GameSettings as they change. Opening always starts on
 * tab 0. Closing sends the settings to the server only while logged in, so edits made here are
 * pushed at that point. The notification checkbox handlers act only while isInit is true, so
 * filling the checkboxes from saved settings writes nothing back and shows no toasts. The account
 * tab offers logout, unregistering, adding Kakao auth to a guest account, and web pages built from
 * URL templates.
 */
using Seltaria;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDialog : ModalPanel
{
    [SerializeField]
    private GameObject _areaTab;
    [SerializeField]
    private GameObject _areaBody;

    [SerializeField]
    private UGUICheckbox _checkAlarmEnable;
    [SerializeField]
    private UGUICheckbox _checkNightAlarmEnable;
    [SerializeField]
    private UGUICheckbox _checkAllowPictorialAppraisedEnable;
    [SerializeField]
    private UGUICheckbox _checkBlockMsgWithoutFriend;

    [SerializeField]
    private Text _textKpicSts;

    [SerializeField]
    private Slider _BGMSlider;
    [SerializeField]
    private UGUICheckbox _checkBGMMute;

    [SerializeField]
    private Slider _EFSSlider;
    [SerializeField]
    private UGUICheckbox _checkEFSMute;

    [SerializeField]
    private Text _gameVersion;
    [SerializeField]
    private Text _kakaoNum;
    [SerializeField]
    private Button _btnLogout;

    [SerializeField]
    private Button _btnAddAuth;

    /// <summary>
    /// True except during UpdateBasicTabUI's refresh. The four notification handlers return without
    /// acting while it is false.
    /// </summary>
    private bool isInit = true;

    /// <summary>
    /// Used by the minus buttons so a value within float error of zero snaps to exactly 0.
    /// </summary>
    private readonly float EPSILON = 0.001f;

    /// <summary>
    /// Shown next to Application.version on the info tab. It reads "-" until something assigns it.
    /// </summary>
    public static string RecentVersion
    {
        get { return _recentVersion; }
        set { _recentVersion = value; }
    }
    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        OnClickTab(0);
    }

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();

        // 설정의 내용을 서버에 반영하는 시점.
        if (MonoSingleton<Session>.instance.isLoggedIn)
        {
            GameData.GameSettings.UpdateGameSettings();
        }
    }

    public void OnClickTab(int tabNum)
    {
        // Uses the same layout as the share dialog: each tab child has "Enabled" and "Disabled"
        // children, and _areaBody has a body at each matching index. Indexes outside 0 to 2 throw
        // after the visuals have switched.
        int num = this._areaTab.transform.childCount;
        for (int i = 0; i < num; i++)
        {
            Transform child = this._areaTab.transform.GetChild(i);
            child.Find("Enabled").gameObject.SetActive(i == tabNum);
            child.Find("Disabled").gameObject.SetActive(i != tabNum);
            this._areaBody.transform.GetChild(i).gameObject.SetActive(i == tabNum);
        }
        switch (tabNum)
        {
            case 0:
                UpdateBasicTabUI();
                return;
            case 1:
                UpdateMusicTabUI();
                return;
            case 2:
                UpdateInfoTabUI();
                return;
        }
        throw new Exception("undefined tab num! " + tabNum);
    }

    private void UpdateBasicTabUI()
    {
        // Turned off so the Value assignments below do not run the check handlers' writes and
        // toasts, then turned back on.
        this.isInit = false;
        _checkAlarmEnable.Value = GameData.GameSettings.AlarmEnable;
        _checkNightAlarmEnable.Value = GameData.GameSettings.NightAlarmEnable;
        _checkAllowPictorialAppraisedEnable.Value = GameData.GameSettings.AllowPictorialAppraised;
        _checkBlockMsgWithoutFriend.Value = GameData.GameSettings.BlockMsgWithoutFriend;
        this.isInit = true;

        UpdateKpicStsUI();
    }

    /// <summary>
    /// Fills the sliders and mute boxes from saved settings. Their handlers write the same values
    /// straight back.
    /// </summary>
    private void UpdateMusicTabUI()
    {
        this._BGMSlider.value = GameData.GameSettings.BGMVolume;
        this._checkBGMMute.Value = GameData.GameSettings.BGMMute;
        this._EFSSlider.value = GameData.GameSettings.EFSVolume;
        this._checkEFSMute.Value = GameData.GameSettings.EFSMute;
    }

    private void UpdateInfoTabUI()
    {
        this._gameVersion.text = string.Format(ST.Get("formatGameVersion"), Application.version, SettingsDialog.RecentVersion);
        this._kakaoNum.text = string.Format(ST.Get("formatKakaoNum"), PhoneInterface.authProvider.localUser.kakaoId, GameData.Account.id);

        // Guests see the add-auth button in place of logout.
        bool isGuest = Seltaria.SeltariaSDK.Instance.IsGuest;
        _btnLogout.gameObject.SetActive(!isGuest);
        _btnAddAuth.gameObject.SetActive(isGuest);
    }

    private void ShowToastMessage(string stKey)
    {
        DateTime now = DateTime.Now;
        // The localized text is formatted with the product name and today's local year, month and
        // day as arguments 0 to 3.
        string message = string.Format(ST.Get(stKey), Application.productName, now.Year, now.Month, now.Day);
        OverlayIconManager.Instance.ShowSimpleNotice(message);
    }

    public void OnCheckAlarmEnable(bool isSet)
    {
        if (this.isInit)
        {
            GameData.GameSettings.AlarmEnable = isSet;

            // The night-alarm and pictorial-appraised checkboxes become usable only while alarms
            // are on. Either way, both are reset to unchecked.
            this._checkNightAlarmEnable.Enabled = isSet;
            this._checkAllowPictorialAppraisedEnable.Enabled = isSet;
            this._checkNightAlarmEnable.Value = false;
            this._checkAllowPictorialAppraisedEnable.Value = false;
            if (isSet)
            {
                ShowToastMessage("textAgreedPushAlarm");
            }
            else
            {
                ShowToastMessage("textDisagreedPushAlarm");
            }
        }
    }

    public void OnCheckNightAlarmEnable(bool isSet)
    {
        if (this.isInit)
        {
            GameData.GameSettings.NightAlarmEnable = isSet;
            if (isSet)
            {
                ShowToastMessage("textAgreedNightPushAlarm");
            }
            else
            {
                ShowToastMessage("textDisagreedNightPushAlarm");
            }
        }
    }

    public void OnCheckAllowPictorialAppraised(bool isSet)
    {
        if (this.isInit)
        {
            GameData.GameSettings.AllowPictorialAppraised = isSet;
            if (isSet)
            {
                ShowToastMessage("textAgreedPictorialPushAlarm");
            }
            else
            {
                ShowToastMessage("textDisagreedPictorialPushAlarm");
            }
        }
    }
    public void OnCheckBlockMsgWithoutFriend(bool isSet)
    {
        if (this.isInit)
        {
            GameData.GameSettings.BlockMsgWithoutFriend = isSet;
            if (isSet)
            {
                ShowToastMessage("textAgreedBlockMsgWithoutFriend");
            }
            else
            {
                ShowToastMessage("textDisagreedBlockMsgWithoutFriend");
            }
        }
    }

    public void OnCheckBGMMute(bool isSet)
    {
        GameData.GameSettings.BGMMute = isSet;
    }

    public void OnCheckEFSMute(bool isSet)
    {
        GameData.GameSettings.EFSMute = isSet;
    }

    public void OnClickKpicSts()
    {
        // Cycles the option through enum values 0, 1, 2 and wraps 2 back to 0. This assumes
        // KakaoPicStatus has exactly those three values.
        GameData.GameSettings.KakaoPictureOption = (KakaoPicStatus)(((int)GameData.GameSettings.KakaoPictureOption + 1) % 3);
        UpdateKpicStsUI();
    }

    public void OnClickKakaoMsgRecv()
    {
        // Guests are refused with a message before the SDK's Kakao message-block dialog is opened.
        if (Seltaria.SeltariaSDK.Instance.IsGuest)
        {
            UI.ShowMessageBoxST("CantDisplayKakaoMsgSettingsInGuest", null, false, null, null, false);
            return;
        }

        Seltaria.SeltariaSDK.Instance.Kakao.ShowKakaoMessageBlockDialog(delegate ()
        {
        }, delegate (int errorCode, string errorMsg, Dictionary<string, object> otherInfos)
        {
            AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos, true, delegate ()
            {
            });
        }
        );
    }

    public void OnClickViewBlockList()
    {
        new Packet.MessengerBlockListGet().Send(delegate (Packet.MessengerBlockListGet.ReceiveData d)
        {
            UI.Appear<BlockMsgListDialog>(delegate (BlockMsgListDialog p)
            {
                p.Init(d.blockList);
            }, null, null, true);
        }, null);
    }

    private void UpdateKpicStsUI()
    {
        // The label key is "KpicSts_" followed by the enum member's name, so each member needs a
        // matching localized string.
        this._textKpicSts.text = ST.Get(string.Format("KpicSts_{0}", GameData.GameSettings.KakaoPictureOption.ToString()));
    }

    public void OnClickBGMMinus()
    {
        // Steps down one tenth and snaps to a tenth. For example, 0.55 gives 4.5, ceil 5, so 0.5;
        // 0.5 gives 0.4. Near 0.1 the result is within EPSILON of zero and becomes exactly 0.
        float newVal = this._BGMSlider.value * 10f - 1f;
        this._BGMSlider.value = (newVal <= EPSILON) ? 0f : Mathf.Max(0f, Mathf.Ceil(newVal) / 10f);
    }

    public void OnClickBGMPlus()
    {
        // Steps up to the next tenth above and caps at 1. For example, 0.55 gives 6.5, floor 6, so
        // 0.6; 0.95 gives 1.0; 1.0 gives 1.1, capped to 1.
        float newVal = Mathf.Min(1f, Mathf.Floor(this._BGMSlider.value * 10f + 1f) / 10f);
        this._BGMSlider.value = newVal;
    }

    /// <summary>
    /// Same stepping as the background-music minus button, applied to the effects slider.
    /// </summary>
    public void OnClickEFSMinus()
    {
        float num = this._EFSSlider.value * 10f - 1f;
        this._EFSSlider.value = ((num <= EPSILON) ? 0f : Mathf.Max(0f, Mathf.Ceil(num) / 10f));
    }

    /// <summary>
    /// Same stepping as the background-music plus button, applied to the effects slider.
    /// </summary>
    public void OnClickEFSPlus()
    {
        float num = Mathf.Min(1f, Mathf.Floor(this._EFSSlider.value * 10f + 1f) / 10f);
        this._EFSSlider.value = num;
    }

    public void OnChangeBGMVolume(float value)
    {
        // Clamps to the range 0 to 1 before storing, whatever the slider sends.
        value = Mathf.Min(1f, Mathf.Max(0f, value));
        GameData.GameSettings.BGMVolume = value;
    }

    public void OnChangeEFSVolume(float value)
    {
        value = Mathf.Min(1f, Mathf.Max(0f, value));
        GameData.GameSettings.EFSVolume = value;
    }

    public void OnClickLogout()
    {
        // Guests get their own confirm and success message keys.
        string messageKey = "LogoutConfirm";
        string successMsgKey = "LogoutSuccess";
        if (Seltaria.SeltariaSDK.Instance.IsGuest)
        {
            messageKey = "GuestLogoutConfirm";
            successMsgKey = "GuestLogoutSuccess";
        }

        UI.ShowMessageBoxST(messageKey, delegate ()
        {
            this.Logout(successMsgKey);
        }, true, null, null, false);
    }

    private void Logout(string stKey)
    {
        // Whatever bool the callback reports, the success message is shown, and closing it quits
        // the application.
        PhoneInterface.authProvider.Logout(delegate (bool b)
        {
            UI.ShowMessageBoxST(stKey, null, false, null, delegate (bool param)
            {
                Application.Quit();
            }, false);
        });
    }

    public void OnClickPolicy()
    {
        // Every URL template here is formatted with market type as {0}, app version as {1} and
        // account id as {2}.
        string formatUrl = Def.generalDefinition.url["urlManagingPolicy"];
        string targetUrl = string.Format(formatUrl, PhoneInterface.GetMarketType(), Application.version, GameData.Account.id);
        PhoneInterface.ShowWebPage(targetUrl);
    }
    public void OnClickGameGuide()
    {
        string formatUrl = Def.generalDefinition.url["urlGameGuide"];
        string targetUrl = string.Format(formatUrl, PhoneInterface.GetMarketType(), Application.version, GameData.Account.id);
        PhoneInterface.ShowWebPage(targetUrl);
    }

    public void OnClickCafe()
    {
        string formatUrl = Def.generalDefinition.url["urlOfficialCafe"];
        string targetUrl = string.Format(formatUrl, PhoneInterface.GetMarketType(), Application.version, GameData.Account.id);
        PhoneInterface.ShowWebPage(targetUrl);
    }

    /// <summary>
    /// Static, so the customer-center page can be opened without a dialog instance.
    /// </summary>
    public static void ProcessOnClickCs()
    {
        string formatUrl = Def.generalDefinition.url["urlCustomerCenter"];
        string targetUrl = string.Format(formatUrl, PhoneInterface.GetMarketType(), Application.version, GameData.Account.id);
        PhoneInterface.ShowWebPage(targetUrl);
    }

    public void OnClickCs()
    {
        ProcessOnClickCs();
    }

    public void OnClickLeave()
    {
        StartCoroutine(ProcessLeave());
    }

    /// <summary>
    /// A player in a family first has the family info fetched and stored. Any role other than
    /// member blocks leaving. Guests are then offered logout instead of unregistering, and others
    /// are asked to confirm unregistering.
    /// </summary>
    private IEnumerator ProcessLeave()
    {
        if (!GameData.Account.fId.IsNullOrEmpty())
        {
            Packet.FamilyInfoGet familyInfoGet = new Packet.FamilyInfoGet(GameData.Account.fId);
            yield return familyInfoGet.SendAwait(false);
            FamilyManager.SetMyFamilyInfo(familyInfoGet.response.family, familyInfoGet.response.memberMap);
            CFamily.FamilyAuthType familyMemberAuthTypeById = FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id);
            if (familyMemberAuthTypeById != CFamily.FamilyAuthType.member)
            {
                UI.ShowMessageBoxST("NotAbleToLeaveDueToFamilyMaster", null, false, null, null, false);
                yield break;
            }
        }
        if (Seltaria.SeltariaSDK.Instance.IsGuest)
        {
            UI.ShowMessageBoxST("GuestLogoutConfirm", delegate
            {
                this.Logout("GuestLogoutSuccess");
            }, true, null, null, false);
        }
        else
        {
            UI.ShowMessageBoxST("ConfirmUnregister", delegate
            {
                PhoneInterface.authProvider.Unregister(delegate
                {
                    // After unregistering succeeds, the leave is logged and a message is shown;
                    // closing it quits the application.
                    PhoneInterface.logProvider.LogLeave(GameData.Account.id);

                    UI.ShowMessageBoxST("UnregisterSuccess", null, false, null, delegate (bool param)
                    {
                        Application.Quit();
                    }, false);
                });
            }, true, null, null, false);
        }
    }

    /// <summary>
    /// 해당 게스트 계정에 인증 추가하는 로직
    /// </summary>
    public void OnClickAddAuth()
    {
        string messageKey = "ConfirmAddAuth";

        UI.ShowMessageBoxST(messageKey, delegate ()
        {
            // Input stays blocked until the SDK calls either the success or the failure callback,
            // and both release it.
            UI.BlockInput();
            
            Seltaria.SeltariaSDK.Instance.AddAuth(new AuthInfo().setKakao(),
                delegate ()
                {
                    UI.UnblockInput();
                    UI.ShowMessageBoxST("CompleteAddAuth", null, false, null, null, false);
                },
                delegate (int errorCode, string errorMsg, Dictionary<string, object> otherInfos)
                {
                    UI.UnblockInput();
                    AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos, true, delegate () { });
                }
            );
        }, true, null, null, false);
    }


    public static string _recentVersion = "-";
}
