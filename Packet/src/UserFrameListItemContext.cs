/*
 * A profile frame list row: assigning Data loads the frame's border texture and shows the lock and
 * the selected mark. A click on an owned frame reports its frame id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A profile frame to pick; frames not owned are locked.
public class UserFrameListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string frameId;
		public bool owned;

		public DataPrototype(string frameId, bool owned)
		{
			this.frameId = frameId;
			this.owned = owned;
		}
	}

	[SerializeField]
	RawImage _border;
	[SerializeField]
	GameObject _lock;
	[SerializeField]
	GameObject _selected;

	public Action<string> onClickAction;

	DataPrototype _data;
	public DataPrototype Data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			// The frame id has to be a key of the frame definitions.
			var frame = Def.userFrameDefinition.frames[_data.frameId];
			_border.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, frame.borderImag);
			_lock.SetActive(!_data.owned);
			// An empty current frame counts as "default", so the default frame row shows as
			// selected.
			string current = GameData.FrameId.IsNullOrEmpty() ? "default" : GameData.FrameId;
			_selected.SetActive(_data.frameId == current);
		}
	}

	public void OnClick()
	{
		// Clicks on locked frames are ignored.
		if (_data.owned)
		{
			onClickAction.CallIfNotNull(_data.frameId);
		}
	}
}
