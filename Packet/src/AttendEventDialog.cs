/*
 * Builds the attendance board from the current attend event's info and reward table, one row per
 * table entry, with curIndex telling each row where today stands. The receive button and every
 * slot click both go through OnClickReceive. OnClickReceive rechecks receivability, then sends
 * EventRewardGet. The reply rebuilds the board and opens the reward panel.
 */
using UnityEngine;
using UnityEngine.UI;

// the monthly attendance board: one slot a day, today's slot is received with the button
public class AttendEventDialog : ModalPanel
{
	[SerializeField] ListItemSource _items;
	[SerializeField] public Button _receiveBtn;

	protected override void Awake()
	{
		base.Awake();
		_items.Binder = delegate (int index, ListItemContext context, object dataObject)
		{
			var ctx = context as AttendEventListItemContext;
			ctx.data = (AttendEventListItemContext.DataPrototype)dataObject;
			ctx.onClickSlot = OnClickReceive;
		};
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		UpdateUI();
	}

	private void UpdateUI()
	{
		var attendInfo = GameData.EventInfo.GetCurrentEventAttendInfo();
		var table = Def.eventDefinition.attendReward[attendInfo.eventId].table;
		bool receivable = GameData.EventInfo.IsAttendEventReceivable();
		// curIndex is cnt while today's slot can still be received and cnt - 1 once it can't; e.g.
		// cnt 3 gives 3 when receivable, else 2.
		int curIndex = receivable ? attendInfo.cnt : attendInfo.cnt - 1;

		_items.Clear();
		for (int i = 0; i < table.Count; i++)
			_items.Add(new AttendEventListItemContext.DataPrototype(i, attendInfo.eventId, curIndex, attendInfo));
		_receiveBtn.interactable = receivable;
	}

	public void OnClickReceive()
	{
		if (!GameData.EventInfo.IsAttendEventReceivable())
			return;

		var attendInfo = GameData.EventInfo.GetCurrentEventAttendInfo();
		// The button is turned off while the request is out; UpdateUI in the reply sets it again
		// from the refreshed receivable state.
		_receiveBtn.interactable = false;
		new Packet.EventRewardGet(attendInfo.type, attendInfo.eventId).Send(r =>
		{
			UpdateUI();
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.Event, true));
		});
	}
}
