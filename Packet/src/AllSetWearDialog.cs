/*
 * Collects the owned pieces of a costume set, shows the set's name and the owned count, and passes
 * the owned list to the onWear callback when the player confirms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// asks whether to wear every owned piece of a costume set
public class AllSetWearDialog : ModalPanel
{
	[SerializeField] Text _textSetName;
	[SerializeField] Text _textOwnedCnt;

	private List<CItem> setItems = new List<CItem>();
	private Action<List<CItem>> onWear;

	public void Init(string setId, Action<List<CItem>> onWear)
	{
		this.onWear = onWear;
		var costumeIds = Def.costumeDefinition.setList[setId].costumeIds;
		setItems.Clear();
		foreach (var costumeId in costumeIds)
		{
			// Pieces the player's items do not include are left out.
			var item = GameData.Items.GetItemByItemId(costumeId);
			if (item != null)
				setItems.Add(item);
		}
		_textSetName.text = ST.GetCostumeSetName(setId);
		// For example, three of five pieces owned gives "3/5".
		_textOwnedCnt.text = string.Format("{0}/{1}", setItems.Count, costumeIds.Count);
	}

	public void OnClickWear()
	{
		UI.Disappear(this);
		onWear.CallIfNotNull(setItems);
	}
}
