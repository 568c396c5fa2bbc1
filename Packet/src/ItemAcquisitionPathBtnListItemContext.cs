/*
 * Shows one place an item can be obtained: a localized label, the matching area icon, and a lock
 * when a stage can't be entered yet. Setting data runs UpdateUI, setting index alternates the
 * label and tip colors, and a click forwards the stock id and drop info to onClickBtn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemAcquisitionPathBtnListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string stockId;

		public DropInfosDetailPrototype.DropInfo dropInfo;
	}

	[SerializeField]
	protected GameObject _areaIcons;

	[SerializeField]
	protected Text _labelWhere;

	[SerializeField]
	protected Image _tip;

	[SerializeField]
	protected Color[] _colors;

	[SerializeField]
	private GameObject _arrowObj;

	[SerializeField]
	private GameObject _lockObj;

	private DataPrototype _data;

	public int _index;

	public Action<string, DropInfosDetailPrototype.DropInfo> onClickBtn;

	public DataPrototype data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			this.UpdateUI();
		}
	}

	private void UpdateUI()
	{
		// Arrow on and lock off are the defaults, so a reused row starts unlocked; only the stage
		// case can switch them.
		this._arrowObj.SetActive(true);
		this._lockObj.SetActive(false);
		switch (this._data.dropInfo.dropType)
		{
		case DropInfosDetailPrototype.DropType.costume:
		case DropInfosDetailPrototype.DropType.design:
		case DropInfosDetailPrototype.DropType.material:
		{
			// The stage number packs three parts. For 10203, value is 1, value2 is (10203 - 10000)
			// / 100 = 2, and value3 is 10203 % 10 = 3.
			int value = this._data.dropInfo.stage / 10000;
			int value2 = (this._data.dropInfo.stage - value * 10000) / 100;
			int value3 = this._data.dropInfo.stage % 10;
			this._labelWhere.text = string.Format(ST.Get("formatItemAcquisitionStage", null), value, value2, value3);
			CCharacter character = GameData.Character;
			// A stage the character can't enter yet shows the lock in place of the arrow.
			if (!character.IsSingleModeStageEnterable(this._data.dropInfo.stage))
			{
				this._arrowObj.SetActive(false);
				this._lockObj.SetActive(true);
			}
			break;
		}
		case DropInfosDetailPrototype.DropType.shop_normal:
			this._labelWhere.text = ST.Get("purchaseFromNormalShop", null);
			break;
		case DropInfosDetailPrototype.DropType.shop_make:
			this._labelWhere.text = ST.Get("purchaseFromMakeShop", null);
			break;
		case DropInfosDetailPrototype.DropType.shop_beauty:
			this._labelWhere.text = ST.Get("purchaseFromBeautyShop", null);
			break;
		case DropInfosDetailPrototype.DropType.shop_luckybox:
			this._labelWhere.text = ST.Get("purchaseFromLuckyBox", null);
			break;
		case DropInfosDetailPrototype.DropType.shop_new:
			this._labelWhere.text = ST.Get("purchaseFromNewShop", null);
			break;
		case DropInfosDetailPrototype.DropType.shop_special:
			this._labelWhere.text = ST.Get("purchaseFromSpecialShop", null);
			break;
		case DropInfosDetailPrototype.DropType.contest:
			this._labelWhere.text = ST.Get("contest", null);
			break;
		case DropInfosDetailPrototype.DropType.starReward:
			// Star rewards name the chapter taken from the drop info.
			this._labelWhere.text = string.Format(ST.Get("formatAcquisitionFromStarReward", null), this._data.dropInfo.chapter);
			break;
		case DropInfosDetailPrototype.DropType.eventPage:
			this._labelWhere.text = ST.Get("purchaseFromEvent", null);
			break;
		}
		for (int i = 0; i < this._areaIcons.transform.childCount; i++)
		{
			Transform child = this._areaIcons.transform.GetChild(i);
			// Only the icon whose child name equals the drop type's enum name stays active.
			child.gameObject.SetActive((child.name == this._data.dropInfo.dropType.ToString()) ? true : false);
			// For design drops, the HaveCheck mark on the design icon shows whether the player
			// already has an item with this stock id.
			if (this._data.dropInfo.dropType == DropInfosDetailPrototype.DropType.design)
			{
				if (child.name == DropInfosDetailPrototype.DropType.design.ToString())
				{
					child.Find("HaveCheck").gameObject.SetActive(GameData.Items.GetItemByItemId(this._data.stockId, false) != null);
				}
			}
		}
	}

	public int index
	{
		get
		{
			return this._index;
		}
		set
		{
			this._index = value;
			// Rows alternate between the first two colors by index parity, so index 3 uses
			// _colors[1]; _colors needs at least two entries.
			this._labelWhere.color = this._colors[this.index % 2];
			this._tip.color = this._colors[this.index % 2];
		}
	}

	public void OnClickBtn()
	{
		this.onClickBtn.CallIfNotNull(this._data.stockId, this._data.dropInfo);
	}
}
