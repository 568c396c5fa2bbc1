/*
 * Shows one row per collection group for the current character's gender, and each row receives its
 * group key as groupId. The list is rebuilt when the panel starts appearing, when it becomes
 * active in the background, and when it is uncovered from an opaque fullscreen panel.
 */
using UnityEngine;


public class CollectionPanel : PanelContext
{
	[SerializeField]
	public ListItemSource items;

	protected override void Awake()
	{
		base.Awake();

		items.Binder = (index, gameObject, dataObject) =>
		{
			var ui = gameObject as CollectionGroupItemContext;
			ui.groupId = (string)dataObject;
		};
	}

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		Init();
	}

	protected override void OnActiveInBack()
	{
		base.OnActiveInBack();
		Init();
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		if (fromOpaqueFullScreen == true)
		{
			Init();
		}
	}

	private void Init()
	{
		items.Clear();
		// Rows follow the enumeration order of groups_w or groups_m, chosen by the current
		// character's gender.
		foreach (var group in (GameData.Character.gender == Gender.w) ? Def.collectionDefinition.groups_w : Def.collectionDefinition.groups_m)
		{
			items.Add(group.Key);
		}
	}
}
