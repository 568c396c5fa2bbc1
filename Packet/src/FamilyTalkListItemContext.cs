/*
 * Renders one family chat row from a DataPrototype and reports the row's height to the list that
 * lays rows out. Setting data first picks the mine-or-friend bubble through isMyTalk, which stores
 * activatedComponent, and only then calls UpdateUI. UpdateUI hides every variant and re-enables
 * the one that matches the talk element type. GetTotalRect and IsSizeGettable read the same type
 * to measure the balloon that is shown, so they depend on data having been set. The join-request
 * and celebrate handlers send a packet or open a panel, using the sender stored in the talk
 * element.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FamilyTalkListItemContext : ListItemSizeGetterableContext
{
	/// <summary>
	/// The one-argument constructor leaves member null and auth at its default, so rendering falls
	/// back to the raw sender string and skips the sender label.
	/// </summary>
	public class DataPrototype
	{
		public CFamilyTalkElement talkElem;

		public CFamilyMember member;

		public CFamily.FamilyAuthType auth;

		public DataPrototype(CFamilyTalkElement talkElem, CFamilyMember member, CFamily.FamilyAuthType auth)
		{
			this.talkElem = talkElem;
			this.member = member;
			this.auth = auth;
		}

		public DataPrototype(CFamilyTalkElement talkElem)
		{
			this.talkElem = talkElem;
		}
	}

	[SerializeField]
	private GameObject _forFriend;

	[SerializeField]
	private GameObject _forMe;

	[SerializeField]
	private GameObject _forNoti;

	[SerializeField]
	private GameObject _forJoinRequest;

	private GameObject activatedComponent;

	private FamilyTalkListItemContext.DataPrototype _data;

	/// <summary>
	/// Defaults to true; the value only acts through the setter, which toggles the two bubble
	/// roots.
	/// </summary>
	private bool _isMyTalk = true;

	public FamilyTalkListItemContext.DataPrototype data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			// Must run before UpdateUI, because UpdateUI looks up the Normal and ForBoast children
			// under activatedComponent, which this setter assigns.
			this.isMyTalk = this.data.talkElem.IsMe();
			this.UpdateUI();
		}
	}

	private bool isMyTalk
	{
		get
		{
			return this._isMyTalk;
		}
		set
		{
			this._isMyTalk = value;
			this._forFriend.gameObject.SetActive(!this._isMyTalk);
			this._forMe.gameObject.SetActive(this._isMyTalk);
			// activatedComponent is the one root that both UpdateUI and GetTotalRect search for
			// the Normal and ForBoast balloons.
			this.activatedComponent = ((!this._isMyTalk) ? this._forFriend : this._forMe);
		}
	}

	private void UpdateUI()
	{
		Transform transform = this.activatedComponent.transform.Find("Normal");
		Transform transform2 = this.activatedComponent.transform.Find("ForBoast");
		// Every variant is hidden first, so a reused row does not keep the content shown for its
		// previous message.
		transform.gameObject.SetActive(false);
		transform2.gameObject.SetActive(false);
		this._forNoti.SetActive(false);
		this._forJoinRequest.SetActive(false);
		switch (this.data.talkElem.type)
		{
		case CFamilyTalkElement.FamilyTalkElementType.Normal:
		{
			transform.gameObject.SetActive(true);
			// Own messages, and messages without a resolved member, get no sender label; otherwise
			// the label is the name, " - ", and the localized text for the auth value.
			if (!this.data.talkElem.IsMe() && this.data.member != null)
			{
				Text component = transform.Find("baloon/t-sender").GetComponent<Text>();
				component.text = this.data.member.name + " - " + ST.Get(this.data.auth.ToString(), null);
			}
			Text component2 = transform.Find("baloon/t-msg").GetComponent<Text>();
			// The message goes through MessengerCharacterValidator first and then through the
			// ng-word filter before it is shown.
			component2.text = Def.ngWordDefinition.CleanNgWordInChat(this.GetProcessedText(this.data.talkElem.msg));
			Text component3 = transform.Find("baloon/t-dtm").GetComponent<Text>();
			component3.text = Util.GetDateStrForMessenger(this.data.talkElem.time);
			break;
		}
		// Noti and JoinRequestClear both show the raw message text unchanged in the notification
		// bubble.
		case CFamilyTalkElement.FamilyTalkElementType.Noti:
		case CFamilyTalkElement.FamilyTalkElementType.JoinRequestClear:
		{
			this._forNoti.SetActive(true);
			Text notiText = this._forNoti.transform.Find("baloon/t-msg").GetComponent<Text>();
			notiText.text = this.data.talkElem.msg;
			break;
		}
		case CFamilyTalkElement.FamilyTalkElementType.ChangeAuth:
		{
			this._forNoti.SetActive(true);
			Text authText = this._forNoti.transform.Find("baloon/t-msg").GetComponent<Text>();
			// If the sender id does not resolve to a family member, the id string itself stands in
			// for the name; the message text is used as a string-table key for the new auth.
			CFamilyMember sender = FamilyManager.GetFamilyMemberById(this.data.talkElem.sender);
			string senderName = (sender != null) ? sender.name : this.data.talkElem.sender;
			authText.text = string.Format(ST.Get("changeAuthNotiFormat", null), senderName, ST.Get(this.data.talkElem.msg, null));
			break;
		}
		case CFamilyTalkElement.FamilyTalkElementType.JoinRequest:
		{
			this._forJoinRequest.SetActive(true);
			Text component4 = this._forJoinRequest.transform.Find("baloon/t-msg").GetComponent<Text>();
			// For join requests the message body is JSON for a CAccount, and only its name goes
			// into the format.
			CAccount cAccount = JsonMapper.Deserialize<CAccount>(this.data.talkElem.msg);
			component4.text = string.Format(ST.Get("familyJoinRequestFormat", null), new object[]
			{
				cAccount.name
			});
			break;
		}
		case CFamilyTalkElement.FamilyTalkElementType.Boast:
		{
			transform2.gameObject.SetActive(true);
			if (!this.data.talkElem.IsMe() && this.data.member != null)
			{
				Text component5 = transform2.Find("baloon/t-sender").GetComponent<Text>();
				component5.text = this.data.member.name + " - " + ST.Get(this.data.auth.ToString(), null);
			}
			Text component6 = transform2.Find("baloon/t-msg").GetComponent<Text>();
			Text component7 = transform2.Find("baloon/t-celebrate cnt").GetComponent<Text>();
			CFamilyBoastElement boast = JsonMapper.Deserialize<CFamilyBoastElement>(this.data.talkElem.msg);
			// Builds text such as "<localized boast type> 1<unit> - <name>", with the rank written
			// as a fixed 1.
			component6.text = string.Format("{0} 1{1} - {2}", new object[]
			{
				ST.Get(boast.type.ToString(), null),
				ST.Get("unit_rank", null),
				(this.data.member != null) ? this.data.member.name : this.data.talkElem.sender
			});
			// The celebrate count is the number of ids in celebrateIds.
			component7.text = boast.celebrateIds.Count.ToString();
			Transform transform3 = transform2.Find("baloon/type");
			for (int i = 0; i < transform3.childCount; i++)
			{
				Transform child = transform3.GetChild(i);
				// Shows only the child under baloon/type whose name equals the boast type's enum
				// name.
				child.gameObject.SetActive(child.name == boast.type.ToString());
			}
			// For other people's boasts the celebrate button is disabled once the current account
			// id is in celebrateIds; for own boasts the button state is left as it was.
			if (!this.data.talkElem.IsMe())
			{
				Button component8 = transform2.Find("baloon/Celebrate Button").GetComponent<Button>();
				component8.interactable = !boast.celebrateIds.Contains(GameData.Account.id);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Both join handlers call this to disable Accept and Reject together before the request is
	/// sent, so neither can be pressed again on this row.
	/// </summary>
	private void SetJoinMemberBtnsInteractable(bool interactable)
	{
		Button component = this._forJoinRequest.transform.Find("baloon/Accept Button").GetComponent<Button>();
		component.interactable = interactable;
		Button component2 = this._forJoinRequest.transform.Find("baloon/Reject Button").GetComponent<Button>();
		component2.interactable = interactable;
	}

	private string GetProcessedText(string msg)
	{
		return MessengerCharacterValidator.GetProcessedText(msg);
	}

	public void OnClick()
	{
	}

	public void OnClickAcceptJoin()
	{
		this.SetJoinMemberBtnsInteractable(false);
		// The requester's id is the talk element's sender and the family is GameData.Account.fId;
		// true accepts here and false rejects in OnClickRejectJoin.
		new Packet.FamilyJoinAccept(GameData.Account.fId, this.data.talkElem.sender, true).Send(null, null);
	}

	public void OnClickRejectJoin()
	{
		this.SetJoinMemberBtnsInteractable(false);
		new Packet.FamilyJoinAccept(GameData.Account.fId, this.data.talkElem.sender, false).Send(null, null);
	}

	public void OnClickCelebrate()
	{
		// Parses the boast JSON again on each click; only the pictorial and contest types open a
		// panel, and any other type does nothing.
		CFamilyBoastElement boastInfo = JsonMapper.Deserialize<CFamilyBoastElement>(this.data.talkElem.msg);
		if (boastInfo.type == BoastType.pictorial)
		{
			UI.Appear(delegate(CelebratePictorialPanel p)
			{
				p.Init(boastInfo, this.data.talkElem.sender, (this.data.member != null) ? this.data.member.name : this.data.talkElem.sender);
			}, null, null, true);
		}
		else if (boastInfo.type == BoastType.contest)
		{
			UI.Appear(delegate(CelebrateContestPanel p)
			{
				p.Init(boastInfo, this.data.talkElem.sender, (this.data.member != null) ? this.data.member.name : this.data.talkElem.sender);
			}, null, null, true);
		}
	}

	/// <summary>
	/// Returns the balloon rect of the variant shown for the current type, with extra height added:
	/// 100 for Normal and Boast, 50 for JoinRequest, none for the notification types. A 240-high
	/// Normal balloon, for example, reports 340. Types without a case return a zero rect.
	/// </summary>
	public override Rect GetTotalRect()
	{
		switch (this.data.talkElem.type)
		{
		case CFamilyTalkElement.FamilyTalkElementType.Normal:
		{
			Rect rect = this.activatedComponent.transform.Find("Normal/baloon").GetComponent<RectTransform>().rect;
			rect.height += 100f;
			return rect;
		}
		case CFamilyTalkElement.FamilyTalkElementType.Noti:
		case CFamilyTalkElement.FamilyTalkElementType.JoinRequestClear:
		case CFamilyTalkElement.FamilyTalkElementType.ChangeAuth:
			return this._forNoti.transform.Find("baloon").GetComponent<RectTransform>().rect;
		case CFamilyTalkElement.FamilyTalkElementType.JoinRequest:
		{
			Rect rect2 = this._forJoinRequest.transform.Find("baloon").GetComponent<RectTransform>().rect;
			rect2.height += 50f;
			return rect2;
		}
		case CFamilyTalkElement.FamilyTalkElementType.Boast:
		{
			Rect rect3 = this.activatedComponent.transform.Find("ForBoast/baloon").GetComponent<RectTransform>().rect;
			rect3.height += 100f;
			return rect3;
		}
		}
		return default(Rect);
	}

	public override bool IsSizeGettable()
	{
		Rect totalRect = this.GetTotalRect();
		// A zero-size rect, as from an unhandled type or a balloon with no size yet, reports the
		// size as not gettable.
		return totalRect.width != 0f || totalRect.height != 0f;
	}
}
