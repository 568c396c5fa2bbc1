/*
 * Init fills the reward slots and the title, and can roll at once. OnClickRoll disables the button
 * and sends RouletteRewardGet. When the request fails, the button becomes usable again. When it
 * succeeds, OnReceiveRouletteRoll lights the won slot, opens SimpleRewardGetPanel and passes the
 * reward to onReceive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The messenger's roulette dialog: shows the roulette's rewards, rolls it on the server, shows the reward won and hands it on.
public class RouletteContext : MonoBehaviour
{
	[SerializeField]
	public Button _rollBtn;
	[SerializeField]
	Text _title;
	[SerializeField]
	UIItemIconBase[] _slots;
	[SerializeField]
	GameObject[] _slotWon;

	public string messengerRewardId;	// empty when rolling the player's own roulette

	private MessengerTalkPanel panel;
	private string rouletteId;
	private Action<CReward> onReceive;

	public void Init(MessengerTalkPanel panel, string messengerRewardId, string rouletteId, List<CReward> rewards, Action<CReward> onReceive, bool rollAtOnce = false, string senderName = null)
	{
		this.panel = panel;
		this.messengerRewardId = messengerRewardId;
		this.rouletteId = rouletteId;
		this.onReceive = onReceive;

		_title.text = senderName.IsNullOrEmpty()
			? ST.GetRouletteST(rouletteId)
			: string.Format(ST.Get("formatRouletteFrom"), senderName, ST.GetRouletteST(rouletteId));
		for (int i = 0; i < _slots.Length; ++i)
		{
			// Slots past rewards.Count are hidden; with 6 slots and 4 rewards, slots 4 and 5 are
			// hidden.
			_slots[i].gameObject.SetActive(i < rewards.Count);
			if (i < rewards.Count)
			{
				_slots[i].Set(rewards[i], null, false, RewardFromType.Messenger);
			}
			// _slotWon is indexed by the _slots loop, so it needs at least as many entries as
			// _slots.
			_slotWon[i].SetActive(false);
		}
		_rollBtn.interactable = true;

		// Rolls right after setup, through the same path as the button.
		if (rollAtOnce)
		{
			OnClickRoll();
		}
	}

	public void OnClickRoll()
	{
		_rollBtn.interactable = false;
		bool ownRoulette = messengerRewardId.IsNullOrEmpty();
		// Exactly one id is sent: the messenger reward id when set, otherwise the roulette id.
		new Packet.RouletteRewardGet(ownRoulette ? null : messengerRewardId, ownRoulette ? rouletteId : null, false).Send(OnReceiveRouletteRoll, (errorCode, errorBody) =>
		{
			_rollBtn.interactable = true;
			return false;
		});
	}

	public void OnReceiveRouletteRoll(Packet.RouletteRewardGet.ReceiveData data)
	{
		for (int i = 0; i < _slotWon.Length; ++i)
		{
			// Only the slot at data.choosedRouletteResult is lit; all the others are turned off.
			_slotWon[i].SetActive(i == data.choosedRouletteResult);
		}
		UI.Appear<SimpleRewardGetPanel>(p => p.Init(new List<CReward> { data.reward }, RewardFromType.Messenger));
		onReceive.CallIfNotNull(data.reward);
	}

	public void OnClickClose()
	{
		panel.OnClickBackInner();
	}
}
