/*
 * Shows one group chat room with its title and member count, and a boast button gated by the group
 * send quota. As in the friend row, a room that was already sent to shows a countdown, which
 * redraws the row when it ends. A disabled room shows the daily group limit on click; otherwise
 * the room id and title go to OnClickBoastCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class KakaoGroupChatListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public SNSProvider.CKakaoChatRoom roomObj;
		public bool isDisabled;

		public DataPrototype(SNSProvider.CKakaoChatRoom roomObj, bool isDisabled) {
			this.roomObj = roomObj;
			this.isDisabled = isDisabled;
		}
	}

	[SerializeField]
	private Text _name;

	[SerializeField]
	private Text _cnt;

	[SerializeField]
	private Button _btnBoast;

	[SerializeField]
	private Button _btnBoastDisabled;

	[SerializeField]
	private RemainTimeCounter _remainTime;

	private DataPrototype _data;

	public Action<string, string> OnClickBoastCallback;

	public DataPrototype data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			this.UpdateUI();
		}
	}

	private void UpdateUI()
	{
		this._name.text = Util.RemoveEmoji(this.data.roomObj.title);
		this._cnt.text = string.Format(ST.Get("formatKakaoFriendCnt", null), this.data.roomObj.cnt);
		// flag is true when a group message has already been sent to this room id under the quota.
		bool flag = GameData.KakaoSendQuota.IsAlreadySended(CKakaoSendQuota.KakaoMsgType.Group, this._data.roomObj.roomId);
		// Before a send, isDisabled chooses between the live button and the greyed one.
		this._btnBoast.gameObject.SetActive(!flag && !this._data.isDisabled);
		this._btnBoastDisabled.gameObject.SetActive(!flag && this._data.isDisabled);
		this._remainTime.gameObject.SetActive(flag);
		if (flag)
		{
			this._remainTime.Init(GameData.KakaoSendQuota.GetNextSendableDtmForSameTarget(CKakaoSendQuota.KakaoMsgType.Group, this._data.roomObj.roomId), delegate(TimeSpan span, Text t)
			{
				t.text = ST.GetFormattedRemainTime(span, null);
			}, delegate(Text t)
			{
				this.UpdateUI();
			}, true);
		}
	}

	public void OnClickBoast()
	{
		if (this._data.isDisabled)
		{
			string title = ST.Get("titleCantKakaoGroupDueToDailyLimit", null);
			// The limit shown is the daily group quota, which is separate from the per-friend
			// message quota.
			string text = string.Format(ST.Get("textCantKakaoGroupDueToDailyLimit", null), Def.generalDefinition.kakaoMsgQuota.dailyGroupQuota);
			UI.ShowMessageBox(title, text, null, null, null, null, null, null, null, false);
		}
		else
		{
			this.OnClickBoastCallback.CallIfNotNull(this.data.roomObj.roomId, this.data.roomObj.title);
		}
	}
}
