/*
 * Shows one roulette entry, with its grade icon, its reward asset icon and its count, and forwards
 * the roulette key when the send button is clicked. Setting Data copies the roulette pair into
 * Roulette before UpdateUI reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendRouletteSelectListItemContext : ListItemContext
{
	public struct DataPrototype
	{
		public KeyValuePair<string, int> roulette;

		public Action<string> onClickSendBtnCallback;

		public bool canSend;
	}

	[SerializeField]
	private Text _amt;

	[SerializeField]
	private Transform _rouletteIconRoot;

	[SerializeField]
	private Transform _assetsRoot;

	[SerializeField]
	private Button _btnSend;

	private DataPrototype _data;

	public Action<string> onClickAction;

	public DataPrototype Data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			this.Roulette = this._data.roulette;
			this.UpdateUI();
		}
	}

	public KeyValuePair<string, int> Roulette
	{
		get;
		set;
	}

	private void UpdateUI()
	{
		// The key must exist in the roulette definitions; only the first reward's type picks the
		// asset icon.
		CRouletteDefinition.RoulettesPrototype roulettesPrototype = Def.rouletteDefinition.roulettes[this.Roulette.Key];
		string grade = roulettesPrototype.grade;
		string assets = roulettesPrototype.rewards[0].type.ToString();
		for (int i = 0; i < this._rouletteIconRoot.childCount; i++)
		{
			Transform child = this._rouletteIconRoot.GetChild(i);
			child.gameObject.SetActive(child.name == grade);
		}
		for (int j = 0; j < this._assetsRoot.childCount; j++)
		{
			Transform child2 = this._assetsRoot.GetChild(j);
			child2.gameObject.SetActive(child2.name == assets);
		}
		this._amt.text = string.Format(ST.Get("formatRouletteAmt", null), this.Roulette.Value);
		// The send button is hidden at a count of zero or less, and when it is shown it is enabled
		// only if canSend is set.
		this._btnSend.gameObject.SetActive(this.Roulette.Value > 0);
		this._btnSend.interactable = this._data.canSend;
	}

	public void OnClick()
	{
		// A callback in the data takes priority; the public onClickAction is used only when the
		// data carries none.
		if (this._data.onClickSendBtnCallback != null)
		{
			this._data.onClickSendBtnCallback.CallIfNotNull(this.Roulette.Key);
		}
		else
		{
			this.onClickAction.CallIfNotNull(this.Roulette.Key);
		}
	}
}
