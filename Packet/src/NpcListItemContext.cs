/*
 * Shows one partner NPC as a list row. Setting data writes the NPC's name, and for an NPC already
 * used it shows the used mark and disables the select button. OnClick passes the row's index to
 * OnClickHandler only for an NPC not yet used, so data must be set before any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A partner NPC of the couple event; an NPC already used can't be picked again.
public class NpcListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CEventDefinition.CoupleEventPrototype.NpcPrototype npc;
		public bool alreadyUsed;
		public int index;

		public DataPrototype(CEventDefinition.CoupleEventPrototype.NpcPrototype npc, bool alreadyUsed, int index)
		{
			this.npc = npc;
			this.alreadyUsed = alreadyUsed;
			this.index = index;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	GameObject _used;
	[SerializeField]
	Button _selectBtn;

	public Action<int> OnClickHandler;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			_name.text = ST.GetNpcName(_data.npc.id);
			_used.SetActive(_data.alreadyUsed);
			_selectBtn.interactable = !_data.alreadyUsed;
		}
	}

	public void OnClick()
	{
		if (!_data.alreadyUsed)
		{
			OnClickHandler.CallIfNotNull(_data.index);
		}
	}
}
