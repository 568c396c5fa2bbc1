using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A collection set in the collection view: its name and completion, arrows to the sets above and below,
// dragging over it turns the set's avatar, and a completed set's reward is claimed from it.
public class CollectionListItemContext : ListItemContext, IDragHandler
{
	/// <summary>
	/// isFirst and isLast hide the up and down arrows. The two callbacks are run when those arrows
	/// are tapped.
	/// </summary>
	public class DataPrototype
	{
		public string setId;
		public bool isFirst;
		public bool isLast;
		public Action onClickUp;
		public Action onClickDown;

		public DataPrototype(string setId, bool isFirst, bool isLast, Action onClickUp, Action onClickDown)
		{
			this.setId = setId;
			this.isFirst = isFirst;
			this.isLast = isLast;
			this.onClickUp = onClickUp;
			this.onClickDown = onClickDown;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	GameObject _completed;
	[SerializeField]
	GameObject _upBtn;
	[SerializeField]
	GameObject _downBtn;
	[SerializeField]
	public Button _btnGetReward;

	public int idx;
	public Action<int, float> onAvatarRotateHandler;	// (index, drag as a fraction of the screen width / 100)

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
			var set = Def.collectionDefinition.setList[_data.setId];
			_name.text = ST.GetCostumeSetName(_data.setId);
			_completed.SetActive(set.costumeIds.TrueForAll(id => GameData.Items.HaveItemByItemId(id)));
			_upBtn.SetActive(!_data.isFirst);
			_downBtn.SetActive(!_data.isLast);
			_btnGetReward.gameObject.SetActive(GameData.Character.IsCostumeSetRewardReceivable(_data.setId));
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		// For example, a 50 px drag on a 1000 px wide screen gives 0.0005. The panel multiplies by
		// -10000, so the avatar turns -5 degrees.
		onAvatarRotateHandler.CallIfNotNull(idx, eventData.delta.x / (Screen.width * 100f));
	}

	public void OnClickUp()
	{
		_data.onClickUp.CallIfNotNull();
	}

	public void OnClickDown()
	{
		_data.onClickDown.CallIfNotNull();
	}

	// a completed set's reward, once: the request marks the set as rewarded, the reward panel gives what the server sends
	public void OnClickGetReward()
	{
		if (!GameData.Character.IsCostumeSetRewardReceivable(_data.setId))
		{
			return;
		}
		// The button is hidden before the request is sent, so a second tap cannot send it again.
		_btnGetReward.gameObject.SetActive(false);
		new Packet.CostumeSetRewardRequest(_data.setId).Send(r => UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.Event)));
	}
}
