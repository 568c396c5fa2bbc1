/*
 * Lets the player choose how many of one material to sell and sends the sale. Init must run first:
 * it looks up the definition, shows the material as a single list entry and sets the count to 1.
 * The curCnt setter refreshes the count label and the price. Plus and minus keep the count between
 * 1 and the owned amount, and OnClickSell sends the sale, applies the returned reward and closes
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaterialSellPanel : ModalPanel
{
	[SerializeField]
	private ListItemSource _material;
	[SerializeField]
	private Text _labelSellCnt;
	[SerializeField]
	public Text _labelPrice;
	[SerializeField]
	public PrefabLoader _currencyLoader;
	private UICurrencyIcon _currency;
	/// <summary>
	/// Loads the prefab on first use and then reuses the cached icon.
	/// </summary>
	private UICurrencyIcon UICurrency
	{
		get
		{
			if(_currency == null)
			{
				_currencyLoader.EnsureLoad();
				_currency = _currencyLoader.GetObject<UICurrencyIcon>();
			}
			return _currency;
		}
	}

	private string materialId;
	private MaterialPrototype materialDef;

	private int _curCnt;
	private int curCnt
	{
		get
		{
			return _curCnt;
		}
		set
		{
			_curCnt = value;
			_labelSellCnt.text = curCnt.ToString();
			UICurrency.currency = Currency.money;
			// Price is sellPrice times count; e.g. a sellPrice of 50 with count 3 shows 150 in the
			// localized digit-grouping format.
			_labelPrice.text = string.Format(ST.Get("format_digitGrouping"), materialDef.sellPrice * curCnt);
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_material.Binder = (index, gameObject, dataObject) => {
			var materialInfoBar = gameObject as MaterialListItemContext;
			materialInfoBar.data = (MaterialListItemContext.DataPrototype) dataObject;
		};
	}

	public void Init(string materialId)
	{
		this.materialId = materialId;
		materialDef = Def.costumeMaterialDefinition.materials[materialId];

		_material.Clear();
		_material.Add(new MaterialListItemContext.DataPrototype(materialId, GameData.Materials.GetCnt(materialId)));

		curCnt = 1;
	}

	public void OnClickSell()
	{
		new Packet.MaterialSell(materialId, curCnt).Send(
			d=>
			{
				CReward.ApplyReward(d.reward, RewardFromType.MaterialSell);
				UI.instance.effectCanvas.StartAnimation(d.reward, _material.gameObject);
				UI.Disappear(this);
			});
	}

	public void OnClickPlus()
	{
		if(curCnt >= GameData.Materials.GetCnt(materialId))
			return;

		curCnt += 1;
	}

	public void OnClickMinus()
	{
		if(curCnt == 1)
			return;

		curCnt -= 1;
	}
}
