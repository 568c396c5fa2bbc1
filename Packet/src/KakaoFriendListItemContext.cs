/*
 * Shows one friend row with a profile image, level and name, and a boast button whose state
 * follows the send quota. A friend who was already messaged gets a countdown to the next allowed
 * send, and when the countdown ends the row redraws itself. A click on a blocked or disabled
 * friend shows a message box; otherwise the id and name go to OnClickBoastCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class KakaoFriendListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public int lev;

		public string name;

		public string kakaoId;

		public CKakaoFriend kf;

		public bool isDisabled;

		public bool isMessageBlocked;

		/// <summary>
		/// Copies the level, name, id and message-blocked flag from the friend; isDisabled comes
		/// from the caller.
		/// </summary>
		public DataPrototype(CKakaoFriend kf, bool isDisabled)
		{
			this.lev = kf.GetLev();
			this.name = kf.kakaoName;
			this.kakaoId = kf.kakaoId;
			this.kf = kf;
			this.isDisabled = isDisabled;
			this.isMessageBlocked = kf.messageBlocked;
		}
	}

	[SerializeField]
	private Text _lev;

	[SerializeField]
	private Text _name;

	[SerializeField]
	private SnsProfileImageLoader _snsProfileLoader;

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
		this._snsProfileLoader.InitWithFriend(this.data.kf, false);
		this._lev.text = string.Format(ST.Get("format_level", null), this.data.lev);
		this._name.text = Util.RemoveEmoji(this.data.name);
		bool alreadySent = GameData.KakaoSendQuota.IsAlreadySended(CKakaoSendQuota.KakaoMsgType.Msg, this._data.kakaoId);
		// The row has three states: after a send, only the countdown shows; otherwise the live
		// button shows when the friend is neither disabled nor blocked, and the greyed button
		// shows when either applies.
		bool boastDisabled = this._data.isDisabled || this._data.isMessageBlocked;
		this._btnBoast.gameObject.SetActive(!alreadySent && !boastDisabled);
		this._btnBoastDisabled.gameObject.SetActive(!alreadySent && boastDisabled);
		this._remainTime.gameObject.SetActive(alreadySent);
		if (alreadySent)
		{
			// The countdown formats each tick as remaining time, and its finish callback runs
			// UpdateUI again, so the row returns to a button state once sending is allowed.
			this._remainTime.Init(GameData.KakaoSendQuota.GetNextSendableDtmForSameTarget(CKakaoSendQuota.KakaoMsgType.Msg, this._data.kakaoId), delegate(TimeSpan span, Text t)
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
		// Blocked is checked before disabled, so a friend who is both gets the blocked message.
		if (this._data.isMessageBlocked)
		{
			UI.ShowMessageBoxST("CantKakaoMessageDueToMessageBlocked", null, false, null, null, false);
		}
		else if (this._data.isDisabled)
		{
			string title = ST.Get("titleCantKakaoMessageDueToDailyLimit", null);
			// The limit shown is the daily message quota from the general definition.
			string text = string.Format(ST.Get("textCantKakaoMessageDueToDailyLimit", null), Def.generalDefinition.kakaoMsgQuota.dailyMsgQuota);
			UI.ShowMessageBox(title, text, null, null, null, null, null, null, null, false);
		}
		else
		{
			this.OnClickBoastCallback.CallIfNotNull(this._data.kakaoId, this._data.name);
		}
	}

	public override void Dispose()
	{
		// Releases the profile image loader that UpdateUI set up.
		this._snsProfileLoader.Dispose();
	}
}
