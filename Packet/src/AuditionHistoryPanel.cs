/*
 * Asks the server for the audition record list each time the panel appears, then lists the
 * account's records. The get-all button is on while any record reward is receivable. A row's
 * button and the get-all button both go through GetRewards. GetRewards sends the record ids and,
 * on the reply, rebuilds the list and shows the rewards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// past audition results; their rewards are received one by one or all at once
public class AuditionHistoryPanel : PanelContext
{
	[SerializeField] ListItemSource _items;
	[SerializeField] Button _btnGetAllRewards;

	private List<CAuditionRecord> records = new List<CAuditionRecord>();

	protected override void Awake()
	{
		base.Awake();
		_items.Binder = delegate (int index, ListItemContext context, object dataObject)
		{
			var ctx = context as AuditionHistorylListItemContext;
			ctx.data = (AuditionHistorylListItemContext.Data)dataObject;
			ctx.onClickHandler = OnClickGetReward;
		};
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		new Packet.AuditionRecordListGet().Send(r => UpdateUI());
	}

	private void UpdateUI()
	{
		// A null record list is treated as empty, so the list shows no rows instead of failing.
		records = GameData.Account.auditionInfo.auditionRecords ?? new List<CAuditionRecord>();
		_items.Clear();
		for (int i = 0; i < records.Count; i++)
			_items.Add(new AuditionHistorylListItemContext.Data(i, records[i]));
		_btnGetAllRewards.interactable = GameData.Account.auditionInfo.GetRecordRewardReceivableIds().Count > 0;
	}

	private void OnClickGetReward(int index)
	{
		// index is the row's position in records, as given to the row's Data when the list was
		// built.
		GetRewards(new List<string> { records[index].id });
	}

	public void OnClickGetAllRewards()
	{
		GetRewards(GameData.Account.auditionInfo.GetRecordRewardReceivableIds());
	}

	private void GetRewards(List<string> recordIds)
	{
		// An empty id list, e.g. get-all with nothing receivable, sends no packet.
		if (recordIds.Count == 0)
			return;
		new Packet.AuditionRecordRewardGet(recordIds).Send(r =>
		{
			UpdateUI();
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.AuditionRecord, true));
		});
	}
}
