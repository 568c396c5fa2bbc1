/*
 * Shows the lucky box slots as a reward list and lets the player buy a box with a ticket or at a
 * price, refresh the slots for free or for gems, and open the probability web page. Appearing,
 * returning from an opaque full-screen panel, or closing an AssetPurchaseDialog all run
 * RequestUpdateUI. It redraws from GameData.Character.luckyBoxSlots, or first fetches new slots
 * when none are held or they have expired. RefreshAndUpdateUI hides the price area and timer,
 * shows the loading overlay, awaits LuckyBoxSlotUpdate, redraws and hides the overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 麻袋ショップパネル.
/// </summary>
public class LuckyBoxShopPanel : PanelContext
{
	[SerializeField] Text _labelTotalGachaMoney;
	[SerializeField] Text _textFreeRefreshCnt;
	[SerializeField] RemainTimeCounter _textRemainTime;

	[SerializeField] GameObject _areaHaveGachaTicket;
	[SerializeField] GameObject _areaNonHaveGachaTicket;
	[SerializeField] Text _textPurchasePrice;
	[SerializeField] Text _textRemainFreeTicket;

	[SerializeField] ListItemSource _items;

	[SerializeField] UGUIShowFadeTween _areaLoading;
	[SerializeField] GameObject _labelAllItemPurchasedNoti;

	protected override void Awake()
	{
		base.Awake();

		// The cast assumes every row the list creates is a RewardListItemContext; the row takes
		// the prototype as it is.
		_items.Binder = delegate (int index, ListItemContext gameObject, System.Object dataObject)
			{
				RewardListItemContext newItem = gameObject as RewardListItemContext;
				newItem.data = (RewardListItemContext.DataPrototype)dataObject;
			};

		// The overlay starts hidden; only RefreshAndUpdateUI shows and hides it.
		_areaLoading.gameObject.SetActive(false);
	}

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		StartCoroutine(RequestUpdateUI());
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		// A redraw is needed only when an opaque full-screen panel covered this one, since
		// purchases made there may have changed the slots.
		if (fromOpaqueFullScreen)
		{
			StartCoroutine(RequestUpdateUI());
		}
	}

	protected override void OnUncoverWithModal(PanelContext parentModalContext)
	{
		base.OnUncoverWithModal(parentModalContext);

		// 購入関連のモーダルが閉じたタイミングで更新.
		if (parentModalContext is AssetPurchaseDialog)
		{
			StartCoroutine(RequestUpdateUI());
		}
	}

	public string TutorialId { get; set; }

	IEnumerator RequestUpdateUI()
	{
		// UpdateUI reads luckyBoxSlots.Value, so when no slots are held or they have expired, a
		// non-forced update is fetched first and RefreshAndUpdateUI draws the list.
		if (!GameData.Character.luckyBoxSlots.HasValue || GameData.Character.luckyBoxSlots.Value.IsExpired())
		{
			yield return RefreshAndUpdateUI(false);
			yield break;
		}

		UpdateUI();
	}

	void UpdateUI()
	{
		// 一旦リストをクリア
		_items.Clear();

		// スロットの住人を入れる
		for (int i = 0; i < GameData.Character.luckyBoxSlots.Value.slots.Count; ++i)
		{
			// Each slot becomes a row from the LuckyBox source, marked as taken when AlreadyGet(i)
			// is true.
			_items.Add(new RewardListItemContext.DataPrototype(GameData.Character.luckyBoxSlots.Value.slots[i],
				false, (RewardFromType?)RewardFromType.LuckyBox, GameData.Character.luckyBoxSlots.Value.AlreadyGet(i), false));
		}

		// Rows already taken still count, so the notice shows only when the slot list itself is
		// empty.
		_labelAllItemPurchasedNoti.SetActive(_items.Count == 0);

		_textRemainTime.gameObject.SetActive(true);
		// The countdown ends 10 seconds after expire, and reaching zero starts a non-forced
		// refresh that reloads the list.
		_textRemainTime.Init(GameData.Character.luckyBoxSlots.Value.expire.AddSeconds(10),
		(span, text) =>
		{
			text.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(span, string.Empty));
		}
		,
		text =>
		{
			StartCoroutine(RefreshAndUpdateUI(false));
		},
		true);

		_textFreeRefreshCnt.text = string.Format(ST.Get("format_item"), GameData.Account.GetLuckyBoxFreeRefreshCnt());

		bool haveTicket = GameData.Account.gachaTicket > 0;
		// Exactly one of the two areas is visible; with zero tickets the price area is shown
		// instead.
		_areaHaveGachaTicket.SetActive(haveTicket);
		_areaNonHaveGachaTicket.SetActive(!haveTicket);
		_textRemainFreeTicket.text = string.Format(ST.Get("formatRemainGachaTicket"), GameData.Account.gachaTicket);

		if (!haveTicket)
		{
			ShopItemPrototype purchaseItem = Def.stockDefinition_c.shopItems["luckyBox"];
			// The price depends on how many times the box has been bought, taken from
			// luckyBoxRepurchaseInfo.
			_textPurchasePrice.text = ST.GetDigitGroupingNumber(purchaseItem.price.GetPriceOfRepurchase(GameData.Account.luckyBoxRepurchaseInfo.GetCurrentValue()));
		}
	}

	public void OnClickGachaPurchase()
	{
		if (!GameData.Character.CanPurchaseLuckybox())
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("CantPurchaseLuckybox");
			return;
		}

		int purchaseCnt = GameData.Account.luckyBoxRepurchaseInfo.GetCurrentValue();

		ShopItemPrototype purchaseItem = Def.stockDefinition_c.shopItems["luckyBox"];

		// A false result stops the purchase before any packet is sent.
		if (!purchaseItem.price.EnsureShopItemRepurchase(purchaseCnt))
		{
			return;
		}

		Packet.LuckyBoxShopItemPurchase packet = new Packet.LuckyBoxShopItemPurchase(TutorialId);

		packet.Send(
			r =>
			{
				// The list is redrawn before the reward panel opens, which receives the items in
				// r.newItems.
				UpdateUI();

				UI.Appear<SimpleRewardGetPanel>(p =>
				{
					p.Init(r.newItems, RewardFromType.LuckyBox, true);
				});
			}
		);
	}

	public void OnClickRefresh()
	{
		var freeRefreshCnt = GameData.Account.GetLuckyBoxFreeRefreshCnt();

		if (freeRefreshCnt > 0)
		{
			UI.ShowMessageBox(
				ST.Get("titleGachaRefreshFree"),
				ST.Get("textGachaRefreshFree"),
				null,
				() => StartCoroutine(RefreshAndUpdateUI(true, true)),
				ST.Get("buttonCancel"),
				null, null, null);
		}
		else
		{
			// The gem cost is looked up from the number of paid refreshes made so far.
			int refreshCost = Def.stockDefinition_c.GetGachaRefreshCost(GameData.Account.GetLuckyBoxRefreshPurchaseCnt());

			if (GameData.Account.gem < refreshCost)
			{
				// With no confirm action, this box only informs the player and no refresh starts.
				UI.ShowMessageBox(
						ST.Get("titleGachaRefreshNotEnoughGem"),
						string.Format(ST.Get("textGachaRefreshNotEnoughGem"), refreshCost),
						null, null, null, null, null, null);
			}
			else
			{
				UI.ShowMessageBox(
				ST.Get("titleGachaRefresh"),
				string.Format(ST.Get("textGachaRefresh"), refreshCost),
				null,
				() => StartCoroutine(RefreshAndUpdateUI(true)),
				ST.Get("buttonCancel"),
				null, null, null);
			}
		}
	}

	IEnumerator RefreshAndUpdateUI(bool force, bool free = false)
	{
		// UpdateUI turns the timer back on and sets the price area again from the ticket count.
		_areaNonHaveGachaTicket.SetActive(false);
		_textRemainTime.gameObject.SetActive(false);
		yield return _areaLoading.Show();

		Packet.LuckyBoxSlotUpdate packet = new Packet.LuckyBoxSlotUpdate(force);
		// UpdateUI waits for the response so that it draws the updated slots.
		yield return packet.SendAwait(false);

		UpdateUI();

		yield return _areaLoading.Hide();
	}

	public void OnClickShowGachaTable()
	{
		string url = Def.generalDefinition.url["urlGachaProbLuckyBox"];
		PhoneInterface.nativeProvider.ShowWebPage(url);
	}
}
