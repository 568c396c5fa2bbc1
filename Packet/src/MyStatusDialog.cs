/*
 * Shows the player's profile panel: level, name, VIP grade, currency balances, avatar icon, a
 * portrait fetched from the server, and a sub panel for entering a coupon code. OnAppearStart
 * fills the fixed text, shows the placeholder portrait area and turns on the loading image.
 * InitLazyLoad then requests account info, loads the portrait and swaps it in. RefreshUI rereads
 * the balances from GameData each time the panel appears or is uncovered. The sub panel's open
 * state is kept in isShowSubPanel, so the hardware back key closes the sub panel before the dialog
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//ゲーム内ステータス表示パネル：新プロフィール画面
public class MyStatusDialog : ModalPanel
{
	/// <summary>
	/// Not serialized; Awake finds it by the child path areaExists/renderer under _areaPictorial,
	/// so the prefab must keep that path with a RawImage on it.
	/// </summary>
	private RawImage					pictorialRenderer;
	[SerializeField]
	private Text						_starVipGrade;
	[SerializeField]
	private SnsProfileImageLoader		_snsProfileImage;
	[SerializeField]
	private GameObject					_areaPictorial;
	[SerializeField]
	private GameObject					_loadingImg;
    [SerializeField]
    private Text                        _gamunLevel;
    [SerializeField]
    private Text                        _gamunName;
    [SerializeField]
    private Text                        _characterName;
    [SerializeField]
    private Text                        _money;
    [SerializeField]
    private Text                        _gem;
    [SerializeField]
    private Text                        _ctMoney;
    [SerializeField]
    private Text                        _adMoney;
    [SerializeField]
    private Text                        _ptMoney;
    //Coupon
    [SerializeField]
    private GameObject                 _dialogCoupon;
    [SerializeField]
    private GameObject                 _btnCoupon;
    [SerializeField]
    private SolnetiaInputField             _input;
    /// <summary>
    /// True while the coupon sub panel is open; OnHardwareBack reads it to decide whether back
    /// closes only the sub panel.
    /// </summary>
    private bool                       isShowSubPanel         = false;
    /// <summary>
    /// Latest text from the coupon input field, set by OnChangeCouponValue and reset to null
    /// whenever the sub panel opens or closes.
    /// </summary>
    private string                     inputCoupon            = null;

    protected override void Awake()
	{
		base.Awake();

		pictorialRenderer = _areaPictorial.transform.Find("areaExists/renderer").GetComponent<RawImage>();
	}

	public override bool IsLogicalSubPanel()
	{
		// 共通カバーは出してほしくないため
		return true;
	}

    /// <summary>
    /// When the coupon sub panel is open, it closes only that panel and returns true to consume the
    /// back press; otherwise the base panel handles back.
    /// </summary>
    public override bool OnHardwareBack(Action action = null)
    {
        if(isShowSubPanel)
        {
            ShowSubPanel(false);
            return true;
        }
        else
        {
            return base.OnHardwareBack(action);
        }
    }

    /// <summary>
    /// Resets both the stored coupon and the input field on open and on close, so a code typed
    /// earlier is never submitted after reopening.
    /// </summary>
    private void ShowSubPanel(bool isShow)
    {
        _dialogCoupon.SetActive(isShow);
        isShowSubPanel      = isShow;
        inputCoupon         = null;
        _input.text         = string.Empty;
    }

    /// <summary>
    /// The areaExists and areaNonExists children are always set to opposite states: true shows the
    /// portrait area and false shows the placeholder.
    /// </summary>
    private void SetActivePictorial(GameObject areaObj, bool isActive)
    {
        areaObj.transform.Find("areaExists").gameObject.SetActive(isActive);
        areaObj.transform.Find("areaNonExists").gameObject.SetActive(!isActive);
    }

	private void SetAvatarIcon()
	{
		_snsProfileImage.InitWithTexture(
			GameData.AvatarIconManager.AvatarIconTexture,
			false,
			GameData.MyRanking,
			GameData.FrameId
		);
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		// The placeholder stays visible until InitLazyLoad has loaded a portrait asset.
		SetActivePictorial(_areaPictorial, false);

		_gamunLevel.text    = string.Format(ST.Get("format_level"), GameData.Account.GetLev().ToString());
		_gamunName.text     = GameData.Account.name;
		// Left blank unless the portrait loads; InitLazyLoad then fills in the character name.
		_characterName.text = string.Empty;

        RefreshUI();

		// The loading image stays on until InitLazyLoad ends, whether or not a portrait arrived.
		ShowLoadingImage(true);
        ShowSubPanel(false);
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);
		RefreshUI();
	}

	protected override void OnUncoverWithModal(PanelContext parentModalContext)
	{
		base.OnUncoverWithModal(parentModalContext);

		// メッセージボックス、設定は下に有っても反映させない
		if (parentModalContext is MessageBoxPanel)	return;
		if (parentModalContext is SettingsDialog)	return;

		RefreshUI();
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		// Releases the profile image and destroys the portrait texture, so neither is kept after
		// the panel closes.
		_snsProfileImage.Dispose();
		DestroyTextures();
	}

	private void DestroyTextures()
	{
		if (pictorialRenderer.texture != null)
			UnityEngine.Object.Destroy(pictorialRenderer.texture);
	}

	private void RefreshUI()
	{
		// Balances are shown with digit grouping. The coupon button is shown only when the
		// session's service info enables coupons. The avatar icon is rebuilt on every refresh.
		int level = GameData.VipLevel;
		_starVipGrade.text	= level.ToString();
		_money.text	        = ST.GetDigitGroupingNumber(GameData.Account.money);
        _gem.text	        = ST.GetDigitGroupingNumber(GameData.Account.gem);
		_ctMoney.text	    = ST.GetDigitGroupingNumber(GameData.Account.ctMoney);
        _adMoney.text	    = ST.GetDigitGroupingNumber(GameData.Account.adMoney);
        _ptMoney.text	    = ST.GetDigitGroupingNumber(GameData.Account.ptMoney);

        _btnCoupon.SetActive(MonoSingleton<Session>.instance.GetServiceInfo().IsCouponEnabled());
		SetAvatarIcon();
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		// Requests this account's info, because its pictorial info is needed to load the portrait.
		Packet.AccountInfoGet packet = new Packet.AccountInfoGet( GameData.Account.id );
		yield return packet.SendAwait(false);

		var pictorialAr = Singleton<PictorialManager>.instance.GetPictorial(this, packet.response.pictorialInfo);
		yield return pictorialAr;
		// If the asset is null, the placeholder area and the blank character name set in
		// OnAppearStart remain.
		if ( null != pictorialAr.asset )
		{
			// Any earlier portrait texture is destroyed before the new one is assigned.
			DestroyTextures();
			SetActivePictorial(_areaPictorial, true);
			pictorialRenderer.texture = pictorialAr.asset.texture;
			_characterName.text = GameData.Character.name;
		}

		ShowLoadingImage(false);
	}

	private void ShowLoadingImage(bool isShow)
	{
		_loadingImg.SetActive(isShow);
	}

	/// <summary>
	/// 自画像表示枠ボタン
	/// </summary>
	public void OnClickPictureChange()
    {
        UI.Appear<ProfileChangeDialog>();
    }

    public void OnClickSettings()
    {
        UI.Appear<SettingsDialog>();
    }

    public void OnClickVipInfo()
    {
        UI.Appear<VipInfoDialog>(
            p =>
            {
                p.Init();
            }
        );
    }

    public void OnClickCoupon()
    {
        ShowSubPanel(true);
    }

    public void OnClickSubmitCoupon()
    {
        // A null or empty code shows a message box and sends nothing.
        if(inputCoupon.IsNullOrEmpty())
        {
            UI.ShowMessageBoxST("EmptyCouponNumber");
            return;
        }
        // Input stays blocked through the SDK call and the gift refresh. It is unblocked in the
        // success path once gifts have refreshed, or in OnSDKFailure.
        UI.BlockInput();
        Seltaria.SeltariaSDK.Instance.UseCoupon(inputCoupon, () => 
                {
                    // After the coupon is accepted, the gift inventory is refreshed before the
                    // completion message is shown; closing that message runs OnClickBack.
                    Util.RunIfAsyncRequestDone(this, CSeltariaGiftInventory.RefreshSeltariaGifts(), b => 
                        {
                            UI.UnblockInput();
                            UI.ShowMessageBoxST("CouponRegisterComplete", 
                                null, 
                                false, 
                                null, 
                                bb =>
                                {
                                    OnClickBack();
                                });
                        });
                }, OnSDKFailure);
    }
    /// <summary>
    /// Unblocks input first, then passes the SDK error to AuthProvider with an empty follow-up
    /// action.
    /// </summary>
    private void OnSDKFailure(int errorCode, string errorMsg, Dictionary<string, object> otherInfos)
    {
        UI.UnblockInput();
        AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos, true, () => {});
    }
    public void OnChangeCouponValue(string value)
    {
        inputCoupon = value;
    }
}
