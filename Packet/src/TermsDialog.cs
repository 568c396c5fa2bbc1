/*
 * Collects consent for the service and privacy terms plus optional push alarm settings. Init
 * stores the detail links and the agreed and not-agreed callbacks. OnClickOK proceeds only when
 * both required boxes are checked. After the dialog disappears, the not-agreed callback fires if
 * the SDK still reports no agreement. Night push is persisted in PlayerPrefs, while the day push
 * flag lives in a static field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TermsDialog : ModalPanel
{
    /// <summary>
    /// Backed by a static field starting true, so it is shared across instances and not saved
    /// between runs.
    /// </summary>
    public static bool PushAlarmEnabled { get { return _pushAlarmEnabled; } set { _pushAlarmEnabled = value; } }
    public static bool ForceSet { get; set; }
    public static bool NightPushAlarmEnabled
    {
        get
        {
            // A missing key reads as 0, hence false, and any nonzero stored value counts as true.
            var nightPushAlarmEnabled = PlayerPrefs.GetInt("nightPushAlarmEnabled", 0);
            return nightPushAlarmEnabled == 0 ? false : true;
        }
        set
        {
            PlayerPrefs.SetInt("nightPushAlarmEnabled", value ? 1 : 0);
        }
    }

    [SerializeField] private Text _termsOfService;
    [SerializeField] private UGUICheckbox _checkSvcTerms;
    [SerializeField] private UGUICheckbox _checkPrivateTerms;
    [SerializeField] private UGUICheckbox _checkNightPush;
    [SerializeField] private UGUICheckbox _checkAgreeAll;
    private static bool _pushAlarmEnabled = true;
    private string _termsOfServiceLink;
    private string _privacyPolicyLink;
    private Action onTermsAgreedCallback;
    private Action onTermsNotAgreedCallback;

    public void Init(string termsOfService, string privacyPolicy, string termsOfServiceLink, string privacyPolicyLink, Action onTermsAgreedCallback, Action onTermsNotAgreedCallback)
    {
        _termsOfServiceLink = termsOfServiceLink;
        _privacyPolicyLink = privacyPolicyLink;

        this.onTermsAgreedCallback = onTermsAgreedCallback;
        this.onTermsNotAgreedCallback = onTermsNotAgreedCallback;

        // Only agree-all is reset here; the individual checkboxes keep whatever state they had.
        _checkAgreeAll.Value = false;
    }

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

        // Set on every appearance and never cleared in this class.
        ForceSet = true;
    }

    public void OnClickOK()
    {
        // Both required terms must be checked, while night push stays optional.
        if (_checkSvcTerms.Value == false || _checkPrivateTerms.Value == false)
        {
            UI.ShowMessageBoxST("ShouldAgreeRequired");
            return;
        }

        Seltaria.SeltariaSDK.Instance.AgreeTerms();
        UI.Disappear(this, onTermsAgreedCallback);
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        // The agreed callback goes through UI.Disappear in OnClickOK. This check covers every
        // other way the dialog finishes disappearing.
        if (!Seltaria.SeltariaSDK.Instance.TermsAgreed)
        {
            onTermsNotAgreedCallback.CallIfNotNull();
        }
    }

    public void OnCheckedSvcTerms(bool isSet)
    {
        // Checking the service terms also switches the push alarm flag and its toast.
        PushAlarmEnabled = isSet;
		if (isSet)
        {
            ShowToastMessage("textAgreedAdPushAlarm");
        }
        else
        {
            HideToastMessage();
        }
    }

    public void OnCheckedPrivateTerms(bool isSet)
    {
    }

    public void OnCheckNightPushAlarm(bool isSet)
    {
        NightPushAlarmEnabled = isSet;
        if (isSet)
        {
            ShowToastMessage("textAgreedAdNightPushAlarm");
        }
        else
        {
            HideToastMessage();
        }
    }

    public void OnCheckedAgreeAll(bool isSet)
    {
        // Agree-all drives all three boxes and both push flags to the same value.
        _checkSvcTerms.Value = isSet;
        _checkPrivateTerms.Value = isSet;
        _checkNightPush.Value = isSet;

        PushAlarmEnabled = isSet;
        NightPushAlarmEnabled = isSet;

        if (isSet)
        {
            ShowToastMessage("textAgreedAdAllPushAlarm");
        }
        else
        {
            HideToastMessage();
        }
    }

    private void ShowToastMessage(string stKey)
    {
        // The localized format receives the product name and today's local year, month and day as
        // arguments 0 to 3.
        DateTime nowDateTime = DateTime.Now;
        string dateMessage = string.Format(
             ST.Get(stKey),
             Application.productName,
             nowDateTime.Year,
             nowDateTime.Month,
             nowDateTime.Day
         );
        OverlayIconManager.Instance.ShowSimpleNotice(dateMessage);
    }

    private void HideToastMessage()
    {
        OverlayIconManager.Instance.HideSimpleNotice();
    }

    public void OnClickTermsOfServiceDetail()
    {
        PhoneInterface.ShowWebPage(_termsOfServiceLink);
    }

    public void OnClickPrivacyPolicyDetail()
    {
        PhoneInterface.ShowWebPage(_privacyPolicyLink);
    }
}
