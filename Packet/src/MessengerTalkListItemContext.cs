/*
 * A chat balloon whose size comes from its content. Setting talkElem shows either the friend's or
 * the player's balloon and, when the talk carries a reward, its icon, received mark and receive
 * button. The button is wired once in Awake to pass this row to onClickReceive.
 * IsPositioningCompleted reports the flag set through SetIsPositioned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A message of a messenger chat, as a balloon of the friend or of the player; a message with a reward has a receive button.
public class MessengerTalkListItemContext : ListItemSizeGetterableContext
{
	[SerializeField]
	GameObject _forFriend;
	[SerializeField]
	GameObject _forMe;
	[SerializeField]
	Text _friendMsg;
	[SerializeField]
	Text _myMsg;
	[SerializeField]
	Text _friendName;
	[SerializeField]
	GameObject _areaReward;
	[SerializeField]
	UIItemIconBase _rewardIcon;
	[SerializeField]
	GameObject _rewardReceived;
	[SerializeField]
	public Button _rewardReceiveBtn;

	public CFriend friend;
	public Action<MessengerTalkListItemContext> onClickReceive;

	private CMessengerTalkElem _talkElem;
	public CMessengerTalkElem talkElem
	{
		get
		{
			return _talkElem;
		}
		set
		{
			_talkElem = value;
			UpdateUI();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Added in Awake rather than on each bind, so a reused row keeps a single listener.
		_rewardReceiveBtn.onClick.AddListener(OnClickReceive);
	}

	public void UpdateUI()
	{
		bool isMe = _talkElem.IsMe();
		_forFriend.SetActive(!isMe);
		_forMe.SetActive(isMe);
		if (isMe)
		{
			_myMsg.text = _talkElem.msg;
		}
		else
		{
			_friendMsg.text = _talkElem.msg;
			// A null friend shows an empty name.
			_friendName.text = friend != null ? friend.name : string.Empty;
		}

		var rewardInfo = _talkElem.rewardInfo;
		_areaReward.SetActive(rewardInfo != null && rewardInfo.reward != null);
		if (rewardInfo != null && rewardInfo.reward != null)
		{
			_rewardIcon.Set(rewardInfo.reward, null, false, RewardFromType.Messenger);
			_rewardReceived.SetActive(rewardInfo.isReceived);
			// IsReceivable decides whether the button can be pressed, while the received mark
			// follows isReceived alone.
			_rewardReceiveBtn.interactable = rewardInfo.IsReceivable();
			// Receiving is offered only on the friend's messages; on the player's own the button
			// is hidden.
			_rewardReceiveBtn.gameObject.SetActive(!isMe);
		}
	}

	public bool IsPositioningCompleted()
	{
		return isPositioned;
	}

	void OnClickReceive()
	{
		onClickReceive.CallIfNotNull(this);
	}
}
