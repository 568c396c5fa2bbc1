/*
 * Store dialog with three tabs. Init sets the tab type and RefreshList shows the matching group
 * and refills the list. Gem rows start billing by stock name. Money rows buy shop items through
 * EnergyPurchaseContext, and the energy tab uses that context's own view. Each purchase passes
 * RefreshList back so the view updates afterwards.
 */
using UnityEngine;

// the store dialog: gems (in-app billing, monthly membership), money and energy (bought with gems)
public class AssetPurchaseDialog : ModalPanel
{
	[SerializeField] public GameObject _gemGroup;
	[SerializeField] GameObject _moneyGroup;
	[SerializeField] MonthlyMembershipContext _monthlyMembership;
	[SerializeField] EnergyPurchaseContext _energyPurchaseContext;
	[SerializeField] ListItemSource _items;

	private RewardType type = RewardType.gem;

	protected override void Awake()
	{
		base.Awake();
		// Binds each list row to its product, index and click handler; every item added to _items
		// must implement AssetPurchaseBtnListItemAdapter.
		_items.Binder = delegate (int index, ListItemContext context, object dataObject)
		{
			var ctx = context as AssetPurchaseBtnListItemContext;
			ctx.data = (AssetPurchaseBtnListItemAdapter)dataObject;
			ctx.index = index;
			ctx.onClickHandler = OnClickItem;
		};
	}

	public void Init(RewardType type)
	{
		this.type = type;
		RefreshList();
	}

	public void RefreshList()
	{
		_gemGroup.SetActive(type == RewardType.gem);
		_moneyGroup.SetActive(type == RewardType.money);
		_energyPurchaseContext.gameObject.SetActive(type == RewardType.energy);
		_items.Clear();

		switch (type)
		{
			case RewardType.gem:
				foreach (var product in Def.stockDefinition_c.normalGemProducts)
					_items.Add(product);
				_monthlyMembership.UpdateMonthlyMembershipUI();
				break;
			case RewardType.energy:
				// The energy tab shows its own context and leaves the list empty.
				_energyPurchaseContext.Init(RefreshList);
				break;
			// Money and any other type list the shop items IsShopItemOf matches for that type.
			default:
				foreach (var item in Def.stockDefinition_c.shopItems.Values)
				{
					if (EnergyPurchaseContext.IsShopItemOf(item, type))
						_items.Add(item);
				}
				break;
		}
	}

	public void OnClickMoneyTab()
	{
		Init(RewardType.money);
	}

	public void OnClickGemTab()
	{
		Init(RewardType.gem);
	}

	public void OnClickEnergyTab()
	{
		Init(RewardType.energy);
	}

	private void OnClickItem(string stockName, int amount, GameObject icon)
	{
		if (type == RewardType.gem)
		{
			// Input is blocked before the billing request, and nothing in this method unblocks it.
			OverlayIconManager.Instance.BlockInput(true);
			PhoneInterface.billingProvider.RequestBilling(stockName);
			return;
		}
		EnergyPurchaseContext.PurchaseShopItem(stockName, type, icon, RefreshList);
	}
}
