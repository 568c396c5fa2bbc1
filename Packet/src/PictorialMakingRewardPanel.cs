/*
 * Full-screen result panel for a finished pictorial: it shows the made image and, when there are
 * rewards, a shopping bag that opens once to show them. After the reward panel, a bonus-box dialog
 * appears, and confirming it requests bonus rewards from the server. Init must run before any
 * click handler. On disappear, the panel destroys the result texture it was given and disposes its
 * prefab loader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//분위기 결과보상 판넬
public class PictorialMakingRewardPanel : PanelContext {
	[SerializeField] private RawImage _resultRawImage;
	[SerializeField] private Transform _rewardRoot;
	[SerializeField] private PrefabLoader _prefabLoader;
	[SerializeField] private GameObject _dialogBonusBox;
	[SerializeField] private Button _popupRecvBtn;
	[SerializeField] private GameObject _popupBoxNotOpened;
	[SerializeField] private GameObject _popupBoxOpened;
	[SerializeField] private Text[] _bonusRewardGemAmt;

	List<CReward> rewards;
	RewardFromType rewardType;
	ShoppingBag shoppingBag;
	string ptUrl;
	/// <summary>
	/// Guards the shopping bag click so it takes effect only once per Init.
	/// </summary>
	bool alreadyOpened;

	private PictorialMakingRewardPanel() {
		this._showStatusBar = false;
		this._opaqueFullscreen = true;
	}

	public override bool IsLogicalSubPanel() {
		return true;
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		// The texture passed to Init is owned by this panel and destroyed here.
		if (_resultRawImage.texture != null) {
			UnityEngine.Object.Destroy(_resultRawImage.texture);
			_resultRawImage.texture = null;
		}
		
		_prefabLoader.Dispose();
	}

	public void Init(List<CReward> rewards, RewardFromType rewardType, Texture2D resultTex, string ptUrl) {
		this.rewards = rewards;
		this.rewardType = rewardType;
		_resultRawImage.texture = resultTex;
		this.ptUrl = ptUrl;

		alreadyOpened = false;

		UIHelper.ClearChildren (_rewardRoot);
		// The shopping bag is only created when rewards exist; OnClickOpenShoppingBag touches it
		// only under the same check.
		if (!rewards.IsNullOrEmpty ()) {
			_prefabLoader.EnsureLoad();
			shoppingBag = _prefabLoader.GetObject<ShoppingBag>();
			shoppingBag.SetState (ShoppingBag.State.Enable);
			shoppingBag.SetClickable (false);		
		}

		foreach (Text txt in this._bonusRewardGemAmt)
		{
			// Each bonus label shows the open cost with a "- " prefix.
			txt.text = "- "+Def.pictorialDefinition.bonusBoxOpen;
		}

		_dialogBonusBox.SetActive (false);
	}

	public void OnClickOpenShoppingBag() {
		if (alreadyOpened)
			return;
		
		alreadyOpened = true;
		if(!rewards.IsNullOrEmpty()) {
			shoppingBag.Open();
			// The reward panel's second callback opens the bonus-box dialog.
			UI.Appear<SimpleRewardGetPanel>( p => p.Init(rewards, rewardType), p => BonusShoppingBagDialogOpen());
		}
		else {
			// With no rewards, the panel simply closes.
			UI.Disappear(this);
		}
	}

	public void OnClickShare() {
		string message = string.Format(ST.Get("pictorialShareMsgTemplate"), PhoneInterface.authProvider.localUser.name);
		PhoneInterface.nativeProvider.SendKakaoMsg(message, ptUrl);
	}

	private void BonusShoppingBagDialogOpen()
	{
		UpdateBonusBoxPopupUI (false);
		_dialogBonusBox.SetActive(true);
	}

	private void UpdateBonusBoxPopupUI(bool isOpened)
	{
		_popupBoxNotOpened.SetActive(!isOpened);
		_popupBoxOpened.SetActive (isOpened);
		_popupRecvBtn.interactable = !isOpened;
	}

	public void OnClickBonusBagOpenConfirm()
	{
		new Packet.BonusBoxPictorialRewardGet ().Send (r => {
			// Shows the bonus rewards, passing callbacks that close this panel and that switch the
			// popup to its opened state.
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.PictorialBonusBox), p =>  UI.Disappear(this), p => UpdateBonusBoxPopupUI(true));
		});
	}
}
