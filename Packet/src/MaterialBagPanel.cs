/*
 * Shows every owned material in a sorted list and rebuilds it each time the panel appears or is
 * uncovered. Awake installs a binder that copies each data record onto its list item. UpdateUI
 * builds one record per entry in GameData.Materials, sorts the records, and replaces the list
 * contents.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MaterialBagPanel : ModalPanel
{
	[SerializeField]
	private ListItemSource _items;

	protected override void Awake()
	{
		base.Awake();
		_items.Binder = (indexer, go, dataObject) =>
		{
			var item = go as MaterialListItemContext;
			item.data = (MaterialListItemContext.DataPrototype) dataObject;
		};
	}

	/// <summary>
	/// 상위 Depth 의 Panel 에 대한 2차 의존을 갖는 경우 그 Panel 의 Reopen 시 Refresh 가 필요한 경우 참조할 API.
	/// </summary>
	/// <returns></returns>
	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		UpdateUI();
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		UpdateUI();
	}

	void UpdateUI()
	{
		var dataObjectList = new List<MaterialListItemContext.DataPrototype>();
		foreach (var entry in GameData.Materials)
		{
			dataObjectList.Add(new MaterialListItemContext.DataPrototype(entry.Key, entry.Value));
		}

		// Sort order is higher grade first, then lower kind, then material name; e.g. grades 3 and
		// 1 with the same kind put grade 3 on top. Every owned material id needs a definition
		// entry.
		dataObjectList.Sort((a, b) => {
			var materialDefA = Def.costumeMaterialDefinition.materials[a.materialId];
			var materialDefB = Def.costumeMaterialDefinition.materials[b.materialId];
			if(materialDefA.grade > materialDefB.grade) return -1;
			if(materialDefA.grade < materialDefB.grade) return 1;
			if(materialDefA.kind < materialDefB.kind) return -1;
			if(materialDefA.kind > materialDefB.kind) return 1;
			return ST.GetMaterialName(a.materialId).CompareTo(ST.GetMaterialName(b.materialId));
		});

		// Clearing first keeps a refresh from duplicating earlier entries.
		_items.Clear();
		_items.AddRange(dataObjectList);
	}
}
