/*
 * Shows the current hot-deal event offer. On appear it resolves the hot-deal event id and its
 * event and hot-deal definitions, and collects the costume rewards for preview. The UpdateUI
 * coroutine fills the title, date range, price and reward list. The purchase button turns on only
 * after the product list has loaded at least once and the deal is not already bought. Purchase
 * asks for confirmation, then blocks input and starts billing for the deal's product id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HotDealEventDialog : ModalPanel {
	[SerializeField] Text _textTitle;
	[SerializeField] Text _textPeriod;
	[SerializeField] ListItemSource _rewards;
	[SerializeField] Text _textPrice;
	[SerializeField] Button _btnPurchase;
	[SerializeField] GameObject _areaLoading;
	[SerializeField] Button _btnPreview;

	string eventId;
	string seltariaPid;
	CEventDefinition.EventInfoPrototype eventDef;
	CEventDefinition.HotDealEventPrototype hotdealProto;

	List<CReward> costumeRewards = new List<CReward>();	// 코스츔 미리보기

	protected override void Awake() {
		base.Awake();
		// The reward list binder casts each row to RewardListItemContext and assigns its data.
		_rewards.Binder = (index, go, dataObject) => {
			var lobbyItemUI = go as RewardListItemContext;
			lobbyItemUI.data = (RewardListItemContext.DataPrototype)dataObject;
		};
	}

	protected override void OnAppearStart() {
		base.OnAppearStart();

		eventId = Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.hotdeal);
		eventDef = Def.eventDefinition.events[eventId];
		hotdealProto = Def.eventDefinition.hotdeal[eventId];
		seltariaPid = hotdealProto.seltariaPid;

		UpdateUI();

		// The list is cleared on each appear so repeated openings do not pile up previews.
		costumeRewards.Clear();
		for(int i=0;i<hotdealProto.rewards.Count;i++) {
			if(hotdealProto.rewards[i].type == RewardType.costume) {
				costumeRewards.Add(hotdealProto.rewards[i]);
			}
		}

		// Preview stays disabled when the deal has no costume rewards.
		this._btnPreview.interactable = !costumeRewards.IsNullOrEmpty();
	}

	protected override void OnUncoverWithModal(PanelContext parentModalContext) {
		base.OnUncoverWithModal(parentModalContext);
		// Refreshing on uncover updates the purchase state after a modal above this one closes.
		UpdateUI();
	}

	public void UpdateUI()
    {
		StartCoroutine(_UpdateUI());
	}

	IEnumerator _UpdateUI() {
		var iapProto = Def.stockDefinition_c.iapProducts[seltariaPid];

		_textTitle.text = ST.GetEventST(eventId);
		_textPeriod.text = string.Format(ST.Get("format_dateRange"), Util.GetFormattedDateStringKst(eventDef.startDate), Util.GetFormattedDateStringKst(eventDef.endDate));
		// KRW prices use the won format; every other currency uses the dollar format.
		string formatStr = (iapProto.GetCurrency() == Currency.KRW) ? "formatWon" : "formatDollar";
		_textPrice.text = string.Format(ST.Get(formatStr), iapProto.GetPriceActual());

		// The list is cleared before refilling, because UpdateUI runs on appear and on every
		// uncover.
		_rewards.Clear();
		for(int i=0;i<hotdealProto.rewards.Count;i++) {
			_rewards.Add(new RewardListItemContext.DataPrototype(hotdealProto.rewards[i], false, RewardFromType.HotDeal));
		}

		// Purchase is disabled first and refreshes the product list only if it has never been
		// initialized.
		this._btnPurchase.interactable = false;
        if (!GameData.SeltariaProductsInfo.IsInitAtLeastOnce()) {
			_areaLoading.SetActive(true);
            yield return GameData.SeltariaProductsInfo.RefreshList();
        }
		_areaLoading.SetActive(false);

		bool isAlreadyPurchased = GameData.Account.IsAlreadyPurchasedHotdeal(eventId);
		this._btnPurchase.interactable = !isAlreadyPurchased;
	}

	public void OnClickPurchase() {
		// The purchase state is checked again at click time, not just from the button state.
		if(GameData.Account.IsAlreadyPurchasedHotdeal(eventId)) {
			UI.ShowMessageBoxST("AlreadyPurchasedHotdeal");
			return;
		}

		UI.ShowMessageBoxST("ConfirmPurchaseHotdeal", () => {
			OverlayIconManager.Instance.BlockInput(true);
			PhoneInterface.billingProvider.RequestBilling(hotdealProto.seltariaPid);
		}, true);
	}

	public void OnClickPreview() {
		// The preview panel receives this dialog's costume reward list.
		UI.Appear<CostumePreviewPanel>((p) => p.Init(this.costumeRewards));
	}
}
