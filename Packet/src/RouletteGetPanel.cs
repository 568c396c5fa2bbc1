/*
 * Modal panel with four areas, of which exactly one is shown at a time: receive a roulette, choose
 * an owned roulette, choose a friend to send it to, and a static info table. Forward steps go
 * through OnClickMyRouletteCase, OnRouletteSelected and OnFriendSelectCompleteBtn, and carry
 * selectedRouletteId and selectedFriendId between them. OnHardwareBack walks the same steps
 * backward. Receiving sends FriendRouletteGet and shows the rewards. Sending sends
 * FriendRoulettePresent, stores the resulting chat message and returns to the roulette list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class RouletteGetPanel : ModalPanel
{
    /// <summary>
    /// Each value matches one area; panelState records which one is showing, and OnHardwareBack
    /// uses it to pick the previous step.
    /// </summary>
    enum PanelState
    {
        RouletteGet,
        RouletteCase,
        RouletteSend,
        RouletteInfo,
    }

    [SerializeField]
	private Text _currentRoulleteObtainable;
	[SerializeField]
	private RemainTimeCounter _nextRouletteRemainTime;
	[SerializeField]
	private Button _btnRecvRoulette;
	[SerializeField]
	private Text _textCurRouletteName;

	[SerializeField]
	private GameObject _areaOpened;
	[SerializeField]
	private GameObject _areaNormal;

	[SerializeField]
	private Image _colorAura1;
	[SerializeField]
	private Image _colorAura2;

	[SerializeField]
	private GameObject _areaRouletteGet;
	[SerializeField]
	private GameObject _areaRouletteCase;
	[SerializeField]
	private GameObject _areaRouletteSend;
	[SerializeField]
    private GameObject _areaRouletteInfo;
	[SerializeField]
    private Transform _areaRouletteInfoRows;

    /// <summary>
    /// Indexed by the numeric value of the RouletteGrade parsed from the grade string, so it needs
    /// an entry for every grade in enum order.
    /// </summary>
    [SerializeField]
	private Color[] _colors;
    
    PanelState panelState;
    string selectedRouletteId;
    string selectedFriendId;

	[SerializeField]
	private ListItemSource _friendRoultteList;
	[SerializeField]
	private GameObject _noFriendsText;
	[SerializeField]
	private GameObject _noRoulettesText;

	[SerializeField]
	private ListItemSource _friendList;

    /// <summary>
    /// Becomes true only in the second callback given to UI.Appear after a successful receive; Init
    /// sets it back to false.
    /// </summary>
    public bool isRouletteReceived = false;

    protected override void Awake()
	{
		base.Awake();

		_friendRoultteList.Binder = (int indexer, ListItemContext go, object dataObject) =>
		{
			FriendRouletteSelectListItemContext item = go as FriendRouletteSelectListItemContext;
			item.Data = (FriendRouletteSelectListItemContext.DataPrototype)dataObject;
			item.onClickAction = OnRouletteSelected;
		};

		_friendList.Binder = (int indexer, ListItemContext go, object dataObject) =>
		{
			RouletteSendFriendListItemContext item = go as RouletteSendFriendListItemContext;
            item.Data = (RouletteSendFriendListItemContext.DataPrototype)dataObject;
            item.onClickAction = OnRouletteSendFriendSelect;
		};

		//set roullete information interface
		for (int i = 0; i < this._areaRouletteInfoRows.childCount; i++)
		{
			Transform area = this._areaRouletteInfoRows.GetChild(i);
			Text[] txt = area.GetComponentsInChildren<Text>();

			//WARNING! rewRouletteCnt is organized by ascending order
			int cnt = Def.rouletteDefinition.rewRouletteCnt.Count - 1 - i;
            string cntText = Def.rouletteDefinition.GenObtainableRouletteString(cnt);

			// Each row needs at least two Text children: the first shows the count and the second
			// the obtainable roulettes.
			txt[0].text = string.Format(ST.Get("format_item"), cnt);
			txt[1].text = cntText;
		}
	}

    public override bool IsLogicalMasterPanel() { return true; }

    protected override void OnAppearStart()
	{
		base.OnAppearStart();
		this.Init();
	}

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        
        // Any exception from clearing the lists is swallowed, so the rest of the disappear
        // sequence still runs.
        try
        {
            this._friendList.Clear();
            this._friendRoultteList.Clear();
        }
        catch (Exception) { }
    }

    void SetDialogStatus(PanelState state)
	{
		this.panelState = state;

		// Each area is active exactly when it matches the given state.
		this._areaRouletteCase.SetActive(state == PanelState.RouletteCase);
		this._areaRouletteGet.SetActive(state == PanelState.RouletteGet);
		this._areaRouletteInfo.SetActive(state == PanelState.RouletteInfo);
		this._areaRouletteSend.SetActive(state == PanelState.RouletteSend);
	}

    public void OnClickRouletteGet()
    {
        if (!GameData.Account.rouletteInfo.IsFriendRouletteGettable())
        {
            UI.ShowMessageBoxST("RouletteNotAvailable");
            return;
        }

        // On success the receive UI is refreshed first, so the button and colors reflect the new
        // gettable state before the reward panel shows.
        new Packet.FriendRouletteGet().Send(r =>
        {
            UpdateRouletteGetUI();

            UI.Appear<SimpleRewardGetPanel>(
                (p) =>
                {
                    p.Init(r.rewards, RewardFromType.RoulettePack);
                },
                (p) =>
                {
                    isRouletteReceived = true;                
                });

            // Removes the pending receive notification after a successful receive.
            NotiQueue.Instance.RemoveNoti(NotiType.RoulettepackGet);
        });
    }

	void Init()
	{
		SetDialogStatus(PanelState.RouletteGet);
		this.selectedRouletteId = null;
        this.selectedFriendId = null;

        UpdateRouletteGetUI();
        this.isRouletteReceived = false;
    }

    void UpdateRouletteGetUI()
    {
        int rouletteMaxCount = Def.rouletteDefinition.rewRouletteCnt.Count - 1;
        // Clamps the new-item count to the last definition index: with five entries and 7 new
        // items, curCount is 4.
        int curCount = Mathf.Min(rouletteMaxCount, GameData.BrandNewItemCnt);
        bool isRecv = GameData.Account.rouletteInfo.IsFriendRouletteGettable();

        this._btnRecvRoulette.interactable = isRecv;
        if (!isRecv)
        {
            // While nothing can be received, the counter shows the remaining time. When it
            // finishes it calls this method again, which re-enables the button.
            System.DateTime remainDtm = GameData.Account.rouletteInfo.GetNextRouletteAvailableTime();
            this._nextRouletteRemainTime.Init(remainDtm, (span, t) =>
            {
                t.text = ST.GetFormattedRemainTimeNumber(span);
            }, (t) =>
            {
                this.UpdateRouletteGetUI();
            }, true);
        }

        this._textCurRouletteName.text = ST.Get(Def.rouletteDefinition.rewRouletteCnt[curCount]["nameKey"]);

        string rouletteType = Def.rouletteDefinition.GetRouletteGrade(curCount);
        // Enum.Parse throws if the grade string is not a RouletteGrade name.
        var roulcol = _colors[(int)Enum.Parse(typeof(RouletteGrade), rouletteType)];
        this._textCurRouletteName.color = roulcol;
        this._colorAura1.color = roulcol;
        this._colorAura2.color = roulcol;

        //set color data
        this._areaOpened.SetActive(!isRecv);
        this._areaNormal.SetActive(isRecv);
        // The area holding the grade visuals is the normal one when a roulette is receivable and
        // the opened one otherwise.
        GameObject target = isRecv ? this._areaNormal : this._areaOpened;

        for (int i = 0; i < target.transform.childCount; i++)
        {
            Transform area = target.transform.GetChild(i);

            // Children named "glow" or with "area" in their name are left alone; every other child
            // is shown only if its name equals the grade string.
            if (area.name == "glow" || area.name.Contains("area")) //others
                continue;

            area.gameObject.SetActive(area.name == rouletteType);
        }
    }

	public override bool OnHardwareBack(Action action = null)
	{
        // With an action, the panel skips step navigation and asks for confirmation first if a
        // roulette is still unreceived.
        if (action != null)
        {
            if (GameData.Account.rouletteInfo.IsFriendRouletteGettable())
            {
                UI.ShowMessageBoxST("NotReceivedRoulette", () => base.OnHardwareBack(action), true);
            }
            else
            {
                base.OnHardwareBack(action);
            }

            return true;
        }

        //Send to Case
        this._areaRouletteGet.SetActive(!(this.panelState == PanelState.RouletteSend));
        this._areaRouletteCase.SetActive(this.panelState == PanelState.RouletteSend);
        this._areaRouletteSend.SetActive(false);
		this._areaRouletteInfo.SetActive(false);

		// Case and Info go back to Get and clear the chosen roulette; Send goes back to Case and
		// clears the chosen friend. Only from Get does the panel close, after a confirmation if a
		// roulette is still unreceived.
		if (this.panelState == PanelState.RouletteCase ||
			this.panelState == PanelState.RouletteInfo)
		{
			this.panelState = PanelState.RouletteGet;
            this.selectedRouletteId = null;

            return true;
		}
		else if (this.panelState == PanelState.RouletteSend)
		{
            this.panelState = PanelState.RouletteCase;
            this.selectedFriendId = null;

            return true;
		}
		
		if (GameData.Account.rouletteInfo.IsFriendRouletteGettable())
		{
            UI.ShowMessageBoxST("NotReceivedRoulette", CloseDialog, true, null, null, true);
		}
		else
		{
			CloseDialog();
		}

        return true;
    }

    private void CloseDialog()
    {
        UI.Disappear<RouletteGetPanel>();
    }

    // 룰렛 보내기
    public void OnClickMyRouletteCase()
	{
		SetDialogStatus(PanelState.RouletteCase);
		InitForAreaRouletteCase();
	}

	void InitForAreaRouletteCase()
	{
		// Lists each defined roulette the player holds with a positive count. Insert(0) puts them
		// in reverse definition order.
		_friendRoultteList.Clear();
		foreach (var roulette in Def.rouletteDefinition.roulettes)
		{
			if (GameData.Account.rouletteInfo.roulettes.ContainsKey(roulette.Key))
			{
				var cnt = GameData.Account.rouletteInfo.roulettes[roulette.Key];
				if (cnt > 0)
				{
					_friendRoultteList.Insert(0, new FriendRouletteSelectListItemContext.DataPrototype()
					{
						roulette = new KeyValuePair<string, int>(roulette.Key, cnt),
						canSend = true
					});
				}
			}
		}

		_noRoulettesText.SetActive(_friendRoultteList.Count == 0);
	}

	public void OnRouletteSelected(string rouletteId)
	{
		this.selectedRouletteId = rouletteId;
		SetDialogStatus(PanelState.RouletteSend);
		InitForAreaRouletteSend();
	}

	/// <summary>
	/// Matches by id rather than by reference, because the same friend can come from both contacts
	/// and followings.
	/// </summary>
	bool ContainsInList(List<CFriend> list, CFriend friend) {
		for(var idx = 0; idx<list.Count; idx++) {
			if(list[idx].id == friend.id) {
				return true;
			}
		}
		
		return false;
	}

	void InitForAreaRouletteSend()
	{
		_friendList.Clear();
		
		List<CFriend> fList = new List<CFriend>();
		
		// Contacts are added first, then each followed friend whose id is not already present.
		// Contacts are not checked against each other.
		GatherContacts(list => {
			for (int i = 0; i < list.Count; i++)
			{
				CFriend fr = (CFriend)list[i];
				fList.Add(fr);
			}
			
			for (int i = 0; i < GameData.Followings.Count; i++)
			{
				var f = GameData.Followings[i];
				if(!ContainsInList(fList, f)) {
					fList.Add(f);
				}
			}
			
			foreach(CFriend flist in fList)
			{
				_friendList.Add(new RouletteSendFriendListItemContext.DataPrototype()
				               {
					friend = flist
				});
			}
			_noFriendsText.SetActive(_friendList.Count == 0);
		});
	}

	void GatherContacts(Action<List<CKakaoFriend>> callback)
	{
		PhoneInterface.snsProvider.GetPlayedKakaoFriends(callback);
	}
	
	void OnRouletteSendFriendSelect(string friendAccountId)
	{
		this.selectedFriendId = friendAccountId;
		// Each entry is replaced with a copy whose selected flag is true only for the chosen id.
		for (int i = 0; i < _friendList.Count; i++)
		{
			var prev = (RouletteSendFriendListItemContext.DataPrototype)_friendList[i];
			_friendList[i] = new RouletteSendFriendListItemContext.DataPrototype()
			{
                friend = prev.friend,
				selected = this.selectedFriendId == prev.friend.id
			};
		}
	}

	public void OnFriendSelectCompleteBtn()
	{
		// Checks run in order: a friend is chosen, the send cooldown for that friend has passed,
		// and the messenger tutorial is done. Only then is the present packet sent.
		if (this.selectedFriendId.IsNullOrEmpty())
		{
            UI.ShowMessageBoxST("RouletteSendNoFriendSelected");
            return;
        }

        if(!GameData.Account.rouletteInfo.IsFriendRouletteSendable(this.selectedFriendId))
        {
            DateTime curTime = GameData.Account.rouletteInfo.GetFriendRouletteSendTime(this.selectedFriendId);
            // The remaining cooldown is measured from the time returned by
            // GetFriendRouletteSendTime.
            TimeSpan remainTimeSpan = Util.GetRemainTime(curTime);

            //MESSAGE
            UI.ShowMessageBox(
                ST.Get("titleRouletteNotSendable"),
                string.Format(ST.Get("textRouletteNotSendable"), ST.GetFormattedRemainTime(remainTimeSpan))
                );

            return;
        }

		if (!GameData.Account.CheckTutorialDone("Messenger")) {
			UI.Appear<MessengerPanel>();
			return;
		}

		OverlayIconManager.Instance.setDelayMissionCompleteShow = true;
        new Packet.FriendRoulettePresent(this.selectedRouletteId, this.selectedFriendId).Send(r =>
		{
			GameData.GetFriendById(this.selectedFriendId, (CFriend f) =>
			{
				string title = ST.Get("titleRoulettePresentSuccess");
		        // The grade comes from the first reward parameter, read as a string.
		        string grade = r.elem.rewardInfo.reward.param[0] as string;
                string desc = string.Format(ST.Get("textRoulettePresentSuccess"), f.name, ST.GetRouletteST(grade));

		        //set title and text
		        UI.ShowMessageBox(title, desc, null, () => //OK action
		        {
					UI.Appear<MessengerPanel>(p =>
					{
						p.InitChatRoom(f.id, null, () => 
						{
							p._messengerTalk.GetSendRewardRoulette(grade);
						});
					});
				});
				
                // Both selections are cleared before the lists are rebuilt.
                this.selectedFriendId = null;
                this.selectedRouletteId = null;
				
				CMessengerTalkElem elem = r.elem;
		        // Loads the friend's talk list before the new element is added to the chat room
		        // and saved.
		        MessengerManager.LoadTalkList(f.id);
		        MessengerManager.AddChatRoomItem(f.id, elem);
		        MessengerManager.SaveTalkElem(f.id, elem);
		        
		        InitForAreaRouletteCase();
				// panelState is still Send here, so this moves the panel back to the roulette list
				// and clears the chosen friend.
				OnHardwareBack();
			});
		});
	}

	public void ShowGoMessengerTutorial()
    {
        if (!GameData.Account.CheckTutorialDone("Messenger"))
        {
			// Only the button with index 1 starts the coroutine; both button actions are empty.
			UI.ShowMessageBox(ST.Get("titleGoMessengerTutorial"), ST.Get("textGoMessengerTutorial"), 
            		ST.Get("later"), () => {}, ST.Get("nowgo"), () => {}, null, null,
			                 (i) => { if(i == 1) StartCoroutine(_ShowGoMessengerTutorial());});
        }
    }

    IEnumerator _ShowGoMessengerTutorial()
	{
		// Waits one frame before the messenger panel appears.
		yield return null;
        UI.Appear<MessengerPanel>();
    }

	// 룰렛 정보
	public void OnClickRouletteInfo()
	{
		SetDialogStatus(PanelState.RouletteInfo);
		InitForRouletteInfo();
	}

	void InitForRouletteInfo()
	{
		//nothing to do
	}
}
