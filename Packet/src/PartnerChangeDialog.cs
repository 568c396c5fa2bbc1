/*
 * Lists a couple event's NPCs so the player can pick one, and reports the chosen index to a
 * handler given by the caller. Awake installs a binder that wires each item's click to
 * OnClickNpcSelect. Init rebuilds the list from the event definition and marks NPCs already used.
 */
using UnityEngine;

public class PartnerChangeDialog : ModalPanel
{
	[SerializeField] ListItemSource items;

	System.Action<int> onSelectHandler = null;
	
	protected override void Awake()
	{
		base.Awake();

		items.Binder = delegate (int index, ListItemContext gameObject, object dataObject) {
			NpcListItemContext script = gameObject as NpcListItemContext;
			script.data = dataObject as NpcListItemContext.DataPrototype;
			script.OnClickHandler = OnClickNpcSelect;
		};
	}

	public void Init(CEventDefinition.CoupleEventPrototype coupleEventDef, CEventInfo.EventCoupleTypeInfo eventInfo, System.Action<int> onSelectHandler)
	{
		this.onSelectHandler = onSelectHandler;

		items.Clear();
		for (int i = 0; i < coupleEventDef.npcs.Count; ++i)
		{
			// Passes the loop index i, so a clicked item reports its position in
			// coupleEventDef.npcs.
			items.Add(new NpcListItemContext.DataPrototype(coupleEventDef.npcs[i], eventInfo.IsAlreadyUsedNpc(coupleEventDef.npcs[i].id), i));
		}
	}

	void OnClickNpcSelect(int index)
	{
		// The dialog is dismissed before the selected index is passed to the handler.
		UI.Disappear(this, null, true);
		onSelectHandler.CallIfNotNull(index);
	}
}
