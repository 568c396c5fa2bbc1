/*
 * Set fills in the name and amount for either a reward or a costume id, and replaces the tap
 * handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The icon of a reward or an item: its name and amount, and a tap handler.
public class UIItemIconBase : MonoBehaviour
{
	[SerializeField]
	private Text _name;
	[SerializeField]
	private Text _amount;
	[SerializeField]
	private Button _button;

	private Action onClick;

	void Awake()
	{
		// The lambda reads onClick at tap time, so each Set changes the handler without adding
		// listeners.
		this._button.onClick.AddListener(() => this.onClick.CallIfNotNull());
	}

	public void Set(CReward reward, Action onClick, bool alreadyBonusApplied, RewardFromType? fromType)
	{
		this.onClick = onClick;
		switch (reward.type)
		{
		// All three types are named as costumes, using the reward's costume id.
		case RewardType.costume:
		case RewardType.costume_other_gender:
		case RewardType.design:
			this._name.text = ST.GetCostumeName(reward.GetCostumeId());
			break;
		case RewardType.material:
			this._name.text = ST.GetMaterialName(reward.GetMaterialId());
			break;
		default:
			this._name.text = reward.type.ToString();
			break;
		}
		int amount = reward.GetDisplayAmount(alreadyBonusApplied, fromType);
		// Amounts of 1 or less show no text.
		this._amount.text = amount > 1 ? string.Format(ST.Get("format_digitGrouping"), amount) : string.Empty;
	}

	// a costume item by its id
	public void Set(string itemId)
	{
		// A tap then does nothing.
		this.onClick = null;
		this._name.text = ST.GetCostumeName(itemId);
		this._amount.text = string.Empty;
	}
}
