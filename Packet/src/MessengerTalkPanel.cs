/*
 * Runs one chat room of the messenger. It binds a talk list to a scrollable variable-size grid,
 * loads cached and server messages for the current friend, merges gift-inventory entries into the
 * admin conversation, and sends typed messages, roulette presents and reply messages. friend
 * starts null and most methods read friend.id, so Init must set it first; Init clears the list
 * and, one frame later, either shows the cache or asks the server, then scrolls to the bottom or
 * to a given reward before moving the scroll view into place. While the room is open the panel is
 * registered with MessengerManager as the new-message handler for that friend, so
 * OnMessageReceived triggers a server refresh. The integer dialogState records which roulette
 * overlay is open, so the back button closes that overlay before it leaves the room.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// 메신저의 채팅창에 해당하는 컴포넌트이다.
/// </summary>
public class MessengerTalkPanel : MonoBehaviour, IMessengerEventHandler, OnMessengerMessageRecievedListener
{
    /// <summary>
    /// The admin and user title areas are toggled as an exclusive pair by UpdateUI, depending on
    /// whether friend.id equals the configured admin id.
    /// </summary>
    [SerializeField]
    private GameObject _areaTitleForAdmin;
    [SerializeField]
    private GameObject _areaTitleForUser;
    [SerializeField]
    private SnsProfileImageLoader _profileImageLoader;
    /// <summary>
    /// Holds CMessengerTalkElem entries in display order, oldest first. The Binder set in Awake
    /// copies friend, the element and the receive callback into each row context.
    /// </summary>
    [SerializeField]
    private ListItemSource _talkingList;
    [SerializeField]
    private SolnetiaInputField _solnetiaInput;
    /// <summary>
    /// Shown when new messages arrive while the grid is not at the bottom. It is hidden when the
    /// grid reports reaching the bottom, when it is clicked, or when Init runs.
    /// </summary>
    [SerializeField]
    private Button _bottomArrowIcon;
    [SerializeField]
    private Button _chatSendBtn;
    [SerializeField]
    private Transform _areaTitle;

    // NOTE : 일반적인 유저와 마스터 유저가 가지는 화면 설정이 매우 달라질 필요가 있어서 하위 화면을 만든 컴포넌트...
    [SerializeField]
    private Text _titleForUser;
    /// <summary>
    /// UpdateUI activates only the direct child named "forAdmin" or "forNormal" that matches the
    /// current mode, and deactivates every other child.
    /// </summary>
    [SerializeField]
    private GameObject _areaChat;

    /// <summary>
    /// Hidden in admin mode, so the admin conversation cannot be blocked from this panel.
    /// </summary>
    [SerializeField]
    private GameObject _blockBtnObj;

    [SerializeField]
    public Button _friendAddBtn;
    [SerializeField]
    public Button _openRouletteSendDialogBtn;
    [SerializeField]
    public GameObject _dialogMyRouletteCase;
    /// <summary>
    /// Active only while sending a roulette to this friend is not yet allowed; it then counts down
    /// to the next allowed send time.
    /// </summary>
    [SerializeField]
    private RemainTimeCounter _rouletteSendRemainTime;
    /// <summary>
    /// Rebuilt by UpdateRouletteCaseUI with one row per owned roulette whose count is above zero.
    /// </summary>
    [SerializeField]   
    public ListItemSource _friendRoultteList;
    /// <summary>
    /// Shown when the rebuilt roulette list has no rows.
    /// </summary>
    [SerializeField]
    private GameObject _noRoulettesText;
    [SerializeField]
    public RouletteContext _dialogRoulettePanel;

    /// <summary>
    /// 메신저 채팅창의 상태
    /// Inner - 내부 쪽 사이트창 표시 끔.
    /// Panel - 채팅 사이트창 등을 띄우는 창.
    /// Site - 채팅시 사이트에서 보낸 메시지를 보는 창.
    /// </summary>
    public enum DialogState
    {
        /// <summary>
        /// The values are stored as ints in dialogState. In this code Panel means the roulette case
        /// dialog is open and Site means the roulette panel is open; OnClickBackInner closes
        /// whichever one is open.
        /// </summary>
        Inner, Panel, Site
    };

    #region MessengerTalkPanel

    /// <summary>
    /// Kept as an int, so every comparison and assignment casts through DialogState.
    /// </summary>
    public int dialogState = ((int)DialogState.Inner);
    
    [NonSerialized]
    public MessengerPanel _parent;
    [NonSerialized]
    public UIVariableSizeGridEx _gridEx;
    protected ScrollRect _scrollRect;
    protected RectTransform _scrollRectTransform;

    /// <summary>
    /// Stays true from Init until the first scroll (to the bottom or to a reward) completes. While
    /// true, OnScrollTop loads no earlier history, so the initial positioning does not pull older
    /// pages in.
    /// </summary>
    protected bool onScrollTopEventLock = true;

    /// <summary>
    /// Set by Init. Most methods dereference it, so it must be assigned before any of them run.
    /// </summary>
    public CFriend friend = null;

    /// <summary>
    /// Recomputed by UpdateUI. When true, chat submission and opening the roulette case are
    /// refused, and Update skips keyboard resizing.
    /// </summary>
    public bool isMessengerMasterMode = false;

    /// <summary>
    /// Baseline scroll view size recorded in Awake. UpdateKeyboardHeight restores it or shrinks the
    /// height from it.
    /// </summary>
    private Vector2 initScrollRectSize;
    private Vector2 initScrollRectPos;
    private Vector2 initPosAreaTitle;
    private Vector2 initPosSendBtn;
    private float initScrollRectHeight;

    /// <summary>
    /// Awake adds the visible position to this offset, so the hidden spot is 2200 units along x
    /// from where the view normally sits. For example, a visible position of (0, -40, 0) gives a
    /// hidden position of (2200, -40, 0). The view is parked there while loading and after Clean.
    /// </summary>
    private Vector3 invisiblePosition = new Vector3(2200, 0, 0);
    private Vector3 visiblePosition = Vector3.zero;

    /// <summary>
    /// Set by OnDisappearFinish and cleared by Init. OnAppearFinish re-registers and refreshes only
    /// when it is set.
    /// </summary>
    private bool needToReload = false; // 바가 열렸을 때 서버 데이터와의 동기화 필요 여부

    private float prevKeyboardHeight;

    /// <summary>
    /// Reused buffer that FilterSeltariaGiftsIfAlreadyAdded refills and then returns as the same
    /// instance, so its contents change on the next call.
    /// </summary>
    private List<CMessengerTalkElem> filteredSeltariaGifts = new List<CMessengerTalkElem>();

    // 메신저 타겟 사용자와의 채팅 방식에 대한 부분.
    public IMessengerTalkProcessor messengerTalkProcessor;
    /// <summary>
    /// Awake constructs this with a reference to the panel and also assigns it to
    /// messengerTalkProcessor. OnClickReceive forwards reward clicks to messengerTalkProcessor.
    /// </summary>
    public NormalMessengerTalkProcessor normalMessengerTalkProcessor;

    /// <summary>
    /// Invoked with the row context once Init's reward scroll reaches the requested reward, and
    /// before onFinishInitHandler runs.
    /// </summary>
    public Action<ListItemContext> onMessengerRewardFound;


    /// <summary>
    /// Resolves the parent MessengerPanel and the child grid and scroll rect, so those must exist
    /// in the hierarchy before any other callback uses them.
    /// </summary>
    void Awake()
    {
        _parent = gameObject.GetComponentInParent<MessengerPanel>();
        _gridEx = GetComponentInChildren<UIVariableSizeGridEx>();
        _scrollRect = GetComponentInChildren<ScrollRect>();
        _scrollRectTransform = _scrollRect.GetComponent<RectTransform>();

        // The visible position must be read before the view is moved away. Otherwise the hidden
        // offset would be added to a position that is already hidden.
        visiblePosition = _scrollRect.transform.localPosition;
        invisiblePosition += visiblePosition;

        _talkingList.Binder = delegate(int index, ListItemContext go, object dataObject)
        {
            MessengerTalkListItemContext ctx = go as MessengerTalkListItemContext;
            ctx.friend = friend;
            ctx.talkElem = dataObject as CMessengerTalkElem;
            ctx.onClickReceive = OnClickReceive;
        };

        // The view is hidden before the baselines are recorded, so initScrollRectPos holds the
        // hidden position, not the visible one.
        _scrollRect.transform.localPosition = invisiblePosition;
        initScrollRectSize = _scrollRectTransform.sizeDelta;
        initScrollRectPos = _scrollRect.transform.localPosition;
        initPosAreaTitle = _areaTitle.localPosition;
        initPosSendBtn = _chatSendBtn.transform.localPosition;
        initScrollRectHeight = _scrollRectTransform.sizeDelta.y;

        // The grid reports reaching its edges through these callbacks. The bottom edge hides the
        // arrow, and the top edge loads older history once the lock is released.
        _gridEx.onScrollBottom = OnScrollBottom;
        _gridEx.onScrollTop = OnScrollTop;

        _friendRoultteList.Binder = delegate(int indexer, ListItemContext go, object dataObject)
        {
            var ctx = go as FriendRouletteSelectListItemContext;
            ctx.Data = (FriendRouletteSelectListItemContext.DataPrototype)dataObject;
            ctx.onClickAction = OnRouletteSelected;
        };

        this.normalMessengerTalkProcessor = new NormalMessengerTalkProcessor(this);
        this.messengerTalkProcessor = normalMessengerTalkProcessor;
    }
    
    /// <summary>
    /// VariableSizeGridEx 내 _talkingList 리스트의 데이터와 뷰를 추가한다.
    /// 추가와 동시에 MessengerTalkPanel의 _talkingList 의 데이터를 갱신한다.
    /// </summary>
    /// <param name="elems">데이터 리스트에 추가할 메신저 톡</param>
    private void AddToTalkingList(List<CMessengerTalkElem> elems)
    {
        // GetDisplayMessageList removes entries from elems itself, so the caller's list is
        // filtered as well.
        _talkingList.AddRange(GetDisplayMessageList(elems));
    }
    

    /// <summary>
    /// 주어진 메신저 리스트 아이템 중 수령할 수 없는 파티 선물을 필터링해서 리스트를 반환한다.
    /// 외부에서 파라미터로 준 리스트에도 바로 반영한다.
    /// </summary>
    /// <param name="elems"></param>
    /// <returns></returns>
    private List<CMessengerTalkElem> GetDisplayMessageList(List<CMessengerTalkElem> elems)
    {
        // Walks backwards so that RemoveAt shifts only entries that have already been visited. For
        // example, removing index 3 moves old index 4 to index 3, but index 4 was checked before
        // index 3.
        for (int i = elems.Count - 1; i >= 0; i--)
        {
            CMessengerTalkElem elem = elems[i];
            // Drops a gift talk only when its reward is still receivable and the inventory no
            // longer holds its id. Gifts already received, and gifts still held, stay in the list.
            if (elem.IsSeltariaGift() && elem.IsRewardReceivable() && !GameData.SeltariaGiftInventory.HasSeltariaGiftById(elem.rewardInfo.seltariaId))
            {
                elems.RemoveAt(i);
            }
        }

        return elems;
    }


    /// <summary>
    /// 활성 상태가 될 때 
    /// </summary>
    void OnEnable()
    {
        // Registers this panel for messenger events every time it is enabled. The chat content
        // itself is reloaded by Init or OnAppearFinish.
        _parent.RegisterMessengerEventHandler(this);
        // NOTE : 라이프 사이클상 OnAppearFinish() 함수에 위치해야할 것이나, 구 아키텍처의 라이프사이클상 OnAppearFinish()가 체계적이지 않음.
        //        error - OnEnable() > OnAppearFinish() > OnDisable()
        //        연락처를 수정기능을 만들지 않음에 따라, 메신저가 다시 열릴 경우 Init() 함수를 다시 호출하는 방향으로 우선 구현.
    }
    
    void Update()
    {
        // Keyboard resizing applies only in user mode, because the admin view has no input.
        if (!isMessengerMasterMode)
        {
            UpdateKeyboardHeight();
        }
    }

    #region Appear Call Back

    public void OnAppearStart()
    {
    }

    public void OnAppearFinish()
    {
        // needToReload is set only after a disappear. In that case the handler is registered
        // again, and the server is queried only if MessengerManager counts unread messages for
        // this friend.
        if (needToReload)
        {
            MessengerManager.AddNewMsgHandler(friend.id, this);
            int cnt = MessengerManager.GetNewMsgCntByFriendId(friend.id);
            if (cnt > 0) // 리스트를 갱신해야하는 경우
            {
                RefreshFromServer();
            }
        }

        // Passing false makes the admin roulette button visible but not interactable after a
        // re-appear.
        UpdateUI(false);
	}

    public void OnDisappearFinish()
    {
        // Stops live updates and marks the room for resynchronisation the next time it appears.
        MessengerManager.RemoveNewMsgHandler(friend.id);
        needToReload = true;
        _profileImageLoader.Dispose();
    }

    #endregion

    /// <summary>
    /// 유저 또는 관리자만 보낼 수 있는 요소들을 제어한다.
    /// </summary>
    public void UpdateUI(bool forceEnableRouletteSendBtn)
    {
        // The mode is derived only from comparing friend.id with the configured admin id, so
        // calling this again after friend changes switches the layout.
        isMessengerMasterMode = friend.id == Def.messengerDefinition.messengerAdminId;
        string targetName = isMessengerMasterMode ? "forAdmin" : "forNormal";
        for (int i = 0; i < _areaChat.transform.childCount; i++)
        {
            _areaChat.transform.GetChild(i).gameObject.SetActive(targetName == _areaChat.transform.GetChild(i).name);
        }

        _areaTitleForAdmin.SetActive(isMessengerMasterMode);
        _areaTitleForUser.SetActive(!isMessengerMasterMode);

        _blockBtnObj.SetActive(!isMessengerMasterMode);


        // In admin mode the roulette button is always shown, and it is interactable only when
        // forceEnableRouletteSendBtn is true; Init passes isTutorialMode here. For other users,
        // the add-friend and roulette buttons swap visibility depending on whether the user is
        // already a friend.
        if (isMessengerMasterMode)
        {
            _openRouletteSendDialogBtn.gameObject.SetActive(true);
            _openRouletteSendDialogBtn.interactable = forceEnableRouletteSendBtn;

            _friendAddBtn.gameObject.SetActive(false);
        }
        else
        {
            var isFriend = GameData.IsFriend(friend.id);

            _friendAddBtn.gameObject.SetActive(!isFriend);
            _openRouletteSendDialogBtn.gameObject.SetActive(isFriend);
            _openRouletteSendDialogBtn.interactable = true;

            _profileImageLoader.InitWithFriend(friend, false);
            _titleForUser.text = friend.name;
        }
    }

    /// <summary>
    /// "친구 요청" 버튼 클릭시 호출
    /// friendFollowing을 호출하여, 상대방과 친구가 되도록한다.
    /// </summary>
    public void OnClickAddFriend()
    {
        // On success UpdateUI runs again, so if GameData.IsFriend now returns true the add button
        // hides and the roulette button appears. No error callback is given.
        new Packet.FriendFollowing(friend.id).Send(
            (result) =>
            {
                UpdateUI(false);
            },
            null
        );
    }

    /// <summary>
    /// 메신저 안에서의 전진/뒤로가기 버튼.
    /// </summary>
    public void OnClickBackInner()
    {
        // Back closes the open overlay first. Only from the Inner state does it clear the room
        // through Clean and ask the parent to close the chat room.
        if (dialogState == ((int)DialogState.Panel))
        {
            dialogState = ((int)DialogState.Inner);
            _dialogMyRouletteCase.SetActive(false);
        }
        else if (dialogState == ((int)DialogState.Site))
        {
            dialogState = ((int)DialogState.Inner);
            _dialogRoulettePanel.gameObject.SetActive(false);
        }
        else
        {
            Clean();
            _parent.OnDisappearChatRoom();
        }
    }

    /// <summary>
    /// 메신저의 채팅 창에서 이 사용자(상대방)에 대해 초기화한다.
    /// </summary>
    /// <param name="friend">채팅 상대방 유저</param>
    public void Init(CFriend friend, string messengerRewardId = null, bool isTutorialMode = false, Action onFinishInitHandler = null)
    {
        // Resets the reload flag, locks top-scroll loading and hides the arrow before switching
        // friend, so events from the previous room do not load its history into this one.
        needToReload = false;
        onScrollTopEventLock = true;
        HideBottomArrowIcon();

        this.friend = friend;
        _parent.SetTitle(friend.name);
        
        dialogState = ((int)DialogState.Inner);
        _dialogMyRouletteCase.SetActive(false);

        // Passing isTutorialMode enables the admin roulette button only during the tutorial.
        UpdateUI(isTutorialMode);

        StartCoroutine(_Init(messengerRewardId, isTutorialMode, onFinishInitHandler));
    }

    /// <summary>
    /// The talk list is cleared first, and loading starts only after a one-frame yield.
    /// </summary>
    IEnumerator _Init(string messengerRewardId, bool notLoadPreviousTalk, Action onFinishInitHandler)
    {
        // NOTE : AddRange() 함수를 실행하기 이전에 PlayerPrefs를 저장하지 않는 이유는, 
        //        클래스내에 데이터를 갖고 있기 때문에 clear 하고 PlayerPrefs 불러올 경우 null 발생.
        _talkingList.Clear();

        yield return null;
        InitLoading(messengerRewardId, notLoadPreviousTalk, onFinishInitHandler);

    }

    private void InitLoading(string messengerRewardId, bool notLoadPreviousTalk, Action onFinishInitHandler)
    {
        // This flag receives Init's isTutorialMode. On this path no server request is made; the
        // view is revealed and the lock released only after the scroll to the bottom finishes.
        if (notLoadPreviousTalk)
        {
            MessengerManager.LoadTalkList(friend.id);
            // NOTE : 서버와 연결없이 캐쉬에 로드한 파일을 바로 나타낼 경우, 보이지 않는 상태로 출력되므로 딜레이
            ScrollToBottom(false, () => 
            {
                _scrollRect.transform.localPosition = visiblePosition;
                onScrollTopEventLock = false;
                if (onFinishInitHandler != null)
                    onFinishInitHandler();
            });

            return;
        }

        // Cached talks are added first and the server messages are appended after them, so new
        // messages appear below the stored history. The new-message handler is registered only
        // after this first response.
        new Packet.MessengerGetMsg(friend.id).Send(
            (result) =>
            {

                List<CMessengerTalkElem> talks = MessengerManager.LoadTalkList(friend.id);
                if (talks != null)
                {
                    AddToTalkingList(talks);
                }
                _OnResponseMessengerGetMsgProc(result.msgs);

                MessengerManager.AddNewMsgHandler(friend.id, this);

                // With a reward id, the view scrolls to that reward instead of to the bottom. Both
                // branches reveal the view and unlock top loading only from the scroll callback.
                if (!string.IsNullOrEmpty(messengerRewardId))
                {
                    ScrollToMessengerReward(messengerRewardId, (ctx) =>
                    {
                        _scrollRect.transform.localPosition = visiblePosition;
                        onScrollTopEventLock = false;

                        //event을 통해서도 message 창의 focus to 가능.
                        if (onMessengerRewardFound != null)
                            onMessengerRewardFound(ctx);

                        if (onFinishInitHandler != null)
                            onFinishInitHandler();
                    });
                }
                else
                {
                    ScrollToBottom(false, () => 
                    {
                        _scrollRect.transform.localPosition = visiblePosition;
                        onScrollTopEventLock = false;
                        if (onFinishInitHandler != null)
                            onFinishInitHandler();
                    });
                }
            },
            null
        );
    }

    /// <summary>
    /// Scans the loaded rows for a reward whose notification id matches. On a miss it prepends the
    /// previous page and rescans from index 0. For example, 20 rows with no match, followed by a
    /// 15-row earlier page, gives 35 rows to scan again. When no earlier page comes back it stops
    /// and throws.
    /// </summary>
    private void ScrollToMessengerReward(string messengerRewardId, Action<ListItemContext> callback = null)
    {
        // 보상 아이디와 일치하는 메신저 항목 인덱스 찾기
        int targetIdx = -1;
        while (targetIdx == -1)
        {
            for (int idx = 0; idx < _talkingList.Count; idx++)
            {
                CMessengerTalkElem talkElem = _talkingList[idx] as CMessengerTalkElem;

                if (talkElem.rewardInfo != null && talkElem.rewardInfo.GetIdForNoti() == messengerRewardId)
                {
                    targetIdx = idx;
                    break;
                }
            }

            if (targetIdx == -1) // 인덱스를 찾지 못했다면, 해당 인덱스를 찾을때까지 리스트 이전 내역을 불러온다.
            {
                List<CMessengerTalkElem> talks = LoadPrevTalkingList();
                if (talks.IsNullOrEmpty())
                {
                    break;
                }
            }
        }

        // 보상 아이디와 일치하는 메신저 항목 포커싱
        if (targetIdx > -1)
        {
            _gridEx.ScrollToElemIdx(targetIdx, callback);
        }
        else
        {
            throw new Exception("Can't find such reward id = " + messengerRewardId);
        }
    }

    /// <summary>
    /// 클린업 붙이면서 남은, 제거 예정 중복 기능.
    /// </summary>
    void ScrollToBottom(bool isSmooth = false, Action callback = null)
    {
        // Forwards only the callback to the grid.
        _gridEx.ScrollToBottom(callback);
    }

    /// <summary>
    /// Clears the cached talks for this friend, unregisters the new-message handler, empties the
    /// input in user mode and parks the view off to the side.
    /// </summary>
    void Clean()
    {
        MessengerManager.ClearCache(friend.id);
        MessengerManager.RemoveNewMsgHandler(friend.id);

        if (!isMessengerMasterMode)
        {
            _solnetiaInput.text = string.Empty;
        }

        _scrollRect.transform.localPosition = invisiblePosition;
    }

    // NOTE : Nick 처리 로직과 입력 처리 로직의 분리가 어려운 상태임.
    public void OnSubmitTalk()
    {
        // Admin mode and whitespace-only text are ignored. The send has no callbacks, so the
        // message is added locally at once, with the player's account id as the speaker, whatever
        // the server later does.
        if (isMessengerMasterMode)
        {
            return;
        }

        string inputedText = _solnetiaInput.text.Trim();
        if (string.IsNullOrEmpty(inputedText))
        {
            return;
        }

        new Packet.MessengerSendMsg(friend.id, inputedText).Send(null, null);

        CMessengerTalkElem talkElem = CMessengerTalkElem.MakeForNormalElem(GameData.Account.id, inputedText);

        _talkingList.Add(talkElem);
        MessengerManager.AddChatRoomItem(friend.id, talkElem);
        MessengerManager.SaveTalkElem(friend.id, talkElem);

        _solnetiaInput.text = string.Empty;

        ScrollToBottom();
    }

    /// <summary>
    /// Fetches this friend's messages and merges them through OnResponseMessengerGetMsg.
    /// </summary>
    void RefreshFromServer()
    {
        new Packet.MessengerGetMsg(friend.id).Send(OnResponseMessengerGetMsg, null);
    }

    /// <summary>
    /// Both arguments are ignored; every notification causes a full fetch for the current friend.
    /// </summary>
    public void OnMessageReceived(string friendId, CMessengerTalkElem talkElem)
    {
        RefreshFromServer();
    }

    private void OnResponseMessengerGetMsg(Packet.MessengerGetMsg.ReceiveData data)
    {
        _OnResponseMessengerGetMsgProc(data.msgs);
    }

    /// <summary>
    /// The unread count is read and then reset to zero before merging. Unread messages not
    /// accounted for by merged gifts or returned entries get an expired placeholder. For example, 6
    /// unread, 1 merged and 3 entries after merging gives 6 - 1 - 3 = 2 placeholders; a negative
    /// result adds none.
    /// </summary>
    private void _OnResponseMessengerGetMsgProc(List<CMessengerTalkElem> newMsgList)
    {
        int newMsgCnt = MessengerManager.GetNewMsgCntByFriendId(friend.id);
        MessengerManager.SetNewMsgCntByFriendId(friend.id, 0);

        int mergedCnt = 0;
        newMsgList = GetMergedListWithSeltariaGifts(newMsgList, out mergedCnt);

        int serverItvCnt = newMsgList.Count; // 실제 서버로부터 받은 항목 카운트
        int expiredMsgCnt = newMsgCnt - mergedCnt - serverItvCnt;

        for (int i = 0; i < expiredMsgCnt; i++)
        {
            newMsgList.Add(CMessengerTalkElem.MakeForNormalElem(friend.id, ST.Get("expiredMsg")));
        }

        if (newMsgList != null && newMsgList.Count > 0)
        {
            // Bottom state is captured before rows are added, because adding rows changes whether
            // the grid sits at the bottom.
            bool isAtBottom = _gridEx.IsAtBottom();

            for (int i = 0; i < newMsgList.Count; i++)
            {
                // Every entry, including placeholders and inserted gifts, is attributed to the
                // friend before it is saved.
                newMsgList[i].speaker = friend.id;
            }

            MessengerManager.SaveNewReceivedMsg(friend.id, newMsgList);
            AddToTalkingList(newMsgList);
                
            if (isAtBottom)
            {
                ScrollToBottom();
            }
            else
            {
                ShowBottomArrowIcon();
            }
        }
    }

    /// <summary>
    /// 특정 톡 리스트의 하단 항목이 파티 선물인 경우
    /// </summary>
    /// <param name="newMsgList"></param>
    /// <returns></returns>
    private List<CMessengerTalkElem> GetMergedListWithSeltariaGifts(List<CMessengerTalkElem> newMsgList, out int mergedCnt)
    {
        // Merging applies only to the admin conversation. Unmatched inventory gifts are placed
        // into newMsgList by time; both lists are assumed to be ordered oldest first.
        mergedCnt = 0;
        if (friend.id != Def.messengerDefinition.messengerAdminId)
        {
            return newMsgList;
        }

        List<CMessengerTalkElem> seltariaGifts = FilterSeltariaGiftsIfAlreadyAdded(out mergedCnt);
        if (seltariaGifts.IsNullOrEmpty())
        {
            return newMsgList;
        }

        // With no server messages, all remaining gifts are appended in their existing order.
        if (newMsgList.Count < 1)
        {
            foreach (var seltariaGift in seltariaGifts)
            {
                newMsgList.Add(seltariaGift);
            }
        }
        else
        {
            List<int> insertPositions = new List<int>(); // 지정될 파티 선물의 index 를 담을 리스트
            // DESC_ME : 해당 기능은 파티 선물에 한해서 자동으로 삽입된다. 삽입되는 시점은 다음에 열거된다.
            // - 파티 선물이 10개 이상이고 톡 리스트 마지막 항목이 파티 선물 일때, 
            // - 파티 선물이 10개 이상이고 톡 리스트 마지막 항목들 보다 오래되었거나,
            // - 파티 선물이 10개 미만에서, 톡 리스트 시간이 선물보다 오래된 경우.
            // 시간이 오래된 순서로 고정되어 있는 convention을 전제로 로직을 구현함.
            for (int j = seltariaGifts.Count - 1; j >= 0; j--)
            {
                for (int k = newMsgList.Count - 1; k >= 0; k--)
                {
                    CMessengerTalkElem seltariaGift = seltariaGifts[j];
                    CMessengerTalkElem talk = newMsgList[k];

                    if (seltariaGift.time >= talk.time)
                    {
                        insertPositions.Add(k + 1);
                        break;
                    }
                    else if (k == 0)
                    {
                        insertPositions.Add(0);
                        break;
                    }
                }
            }

            // Gifts are inserted newest first, so each earlier, lower slot is still valid. In the
            // example above, 25 goes at slot 2 and then 15 at slot 1, giving 10, 15, 20, 25, 30.
            for (int j = seltariaGifts.Count - 1; j >= 0; j--)
            {
                newMsgList.Insert(insertPositions[seltariaGifts.Count - j - 1], seltariaGifts[j]);
            }
        }

        return newMsgList;
    }

    /// <summary>
    /// Copies the inventory gifts and snapshots the loaded talks. A talk whose reward notification
    /// id matches a gift takes that gift's data through Set, and the gift is removed and counted.
    /// Whatever is unmatched is returned for insertion by time.
    /// </summary>
    private List<CMessengerTalkElem> FilterSeltariaGiftsIfAlreadyAdded(out int mergedCnt)
    {
        mergedCnt = 0;

        filteredSeltariaGifts.Clear();
        filteredSeltariaGifts.AddRange(GameData.SeltariaGiftInventory.GetGifts());
        List<CMessengerTalkElem> talks = new List<CMessengerTalkElem>();
        for (int i = 0; i < _talkingList.Count; i++)
        {
            talks.Add(_talkingList[i] as CMessengerTalkElem);
        }

        List<CMessengerTalkElem> gifts = filteredSeltariaGifts;
        while (true)
        {
            // DESC_ME : 삽입할 항목과 일치하는 메신저 톡 정보가 있는 경우 삽입할 항목으로 대체한다.
            foreach (var talk in talks)
            {
                if (talk.rewardInfo == null)
                {
                    continue;
                }

                // DESC_ME : gifts 리스트를 순환하므로 삭제시 항상 역순으로 순회해야 한다.
                for (int i = gifts.Count - 1; i >= 0; i--)
                {
                    CMessengerTalkElem gift = gifts[i];
                    if (talk.rewardInfo.GetIdForNoti() == gift.rewardInfo.GetIdForNoti())
                    {
                        talk.Set(gift);
                        gifts.Remove(gift);
                        mergedCnt++;
                    }
                }
            }
            // DESC_ME : 아직 파티 선물이 남은 경우, 지연된 선물이거나 10개 이상의 선물인 케이스 경우 이 조건에 부합한다.
            if (gifts.Count < 1)
            {
                break;
            }

            // Stops once the oldest remaining gift is newer than the oldest talk checked so far,
            // since older pages cannot contain it. Otherwise the previous page is loaded,
            // prepended to the visible list, and only that page is checked next.
            if (!talks.IsNullOrEmpty() && gifts[0].time > talks[0].time)
            {
                break;
            }

            List<CMessengerTalkElem> prefTalks = LoadPrevTalkingList();
            if (prefTalks.IsNullOrEmpty())
            {
                break;
            }

            talks = prefTalks;
        }

        return gifts;
    }

    public void ShowBottomArrowIcon()
    {
        _bottomArrowIcon.gameObject.SetActive(true);
    }

    public void HideBottomArrowIcon()
    {
        _bottomArrowIcon.gameObject.SetActive(false);
    }

    public void OnClickBottomArrowIcon()
    {
        ScrollToBottom();
        HideBottomArrowIcon();
    }

    /// <summary>
    /// Ignored until the initial positioning finishes.
    /// </summary>
    private void OnScrollTop()
    {
        if (onScrollTopEventLock)
            return;

        LoadPrevTalkingList();
    }

    /// <summary>
    /// Prepends the filtered earlier page and returns that same list, or null when there is none.
    /// Because filtering removes entries from this list, a page whose entries are all filtered out
    /// also reads as empty to callers that stop on empty.
    /// </summary>
    private List<CMessengerTalkElem> LoadPrevTalkingList()
    {
        List<CMessengerTalkElem> talks = MessengerManager.LoadPrevTalkList(friend.id);

        if (talks != null)
        {
            _talkingList.InsertRange(0, GetDisplayMessageList(talks));
        }

        return talks;
    }
    
    public void OnClickMsgArea()
    {
    }

    /// <summary>
    /// Acts only when the height differs from the last value seen. A height below 150 restores the
    /// baseline; otherwise the view shrinks by the height plus 96. For example, a height of 400
    /// with a baseline height of 1200 gives 1200 - 496 = 704.
    /// </summary>
    void UpdateKeyboardHeight()
    {
        float currentKeyboardHeight = 0f;
        if (currentKeyboardHeight != prevKeyboardHeight)
        {
            prevKeyboardHeight = currentKeyboardHeight;
            if (currentKeyboardHeight < 150)
            {
                _scrollRectTransform.sizeDelta = initScrollRectSize;
            }
            else
            {
                _scrollRectTransform.sizeDelta = new Vector2(initScrollRectSize.x, initScrollRectSize.y - (currentKeyboardHeight + 96));
                ScrollToBottom();
            }
        }
    }

    /// <summary>
    /// Reaching the bottom means the newest rows are visible, so the arrow is hidden.
    /// </summary>
    private void OnScrollBottom()
    {
        HideBottomArrowIcon();
    }


    #region Roulette Send

    /// <summary>
    /// 메신저의 룰렛 보내기 버튼 클릭시 호출되는 함수.
    /// </summary>
    public void OnClickSendRoulette()
    {
        // The admin cannot open the roulette case.
        if (isMessengerMasterMode)
        {
            return;
        }

        UpdateRouletteCaseUI();
    }

    /// <summary>
    /// Rebuilds the case on every call. When sending is not yet allowed, every row gets canSend
    /// false and a countdown runs; when it ends, its completion callback calls this method again,
    /// which re-checks whether sending is allowed.
    /// </summary>
    private void UpdateRouletteCaseUI()
    {
        dialogState = ((int)DialogState.Panel);

        _dialogMyRouletteCase.SetActive(true);

        _friendRoultteList.Clear();

        var rouletteSendable = true;

        if (GameData.Account.rouletteInfo.IsFriendRouletteSendable(friend.id))
        {
            _rouletteSendRemainTime.gameObject.SetActive(false);
        }
        else
        {
            rouletteSendable = false;
            _rouletteSendRemainTime.gameObject.SetActive(true);
            _rouletteSendRemainTime.Init(GameData.Account.rouletteInfo.GetFriendRouletteSendTime(friend.id),
                (span, t) => { t.text = ST.Get("ContestMain_RemainTime") + " " + ST.GetFormattedRemainTimeNumber(span); },
                t => { UpdateRouletteCaseUI(); }
            );
        }

        // Only roulettes the account owns with a count above zero are listed. Each is inserted at
        // index 0, so rows appear in reverse definition order.
        foreach (var pair in Def.rouletteDefinition.roulettes)
        {
            if (GameData.Account.rouletteInfo.roulettes.ContainsKey(pair.Key))
            {
                int value = GameData.Account.rouletteInfo.roulettes[pair.Key];
                if (0 < value)
                {

                    _friendRoultteList.Insert(0,
                    new FriendRouletteSelectListItemContext.DataPrototype
                    {
                        roulette = new KeyValuePair<string, int>(pair.Key, value),
                        canSend = rouletteSendable,
                    });
                }
            }
        }

        _noRoulettesText.SetActive(_friendRoultteList.Count == 0);
    }


    /// <summary>
    /// Sendability is checked again at click time, because the rows may have been built before the
    /// state changed.
    /// </summary>
    private void OnRouletteSelected(string rouletteId)
    {
        if (!GameData.Account.rouletteInfo.IsFriendRouletteSendable(friend.id))
        {
            return;
        }

        FriendRoulettePresent(rouletteId);
    }

    /// <summary>
    /// 룰렛 보내기 패킷을 호출하는 부분.
    /// </summary>
    /// <param name="rouletteId"></param>
    public void FriendRoulettePresent(string rouletteId)
    {
        // On success the server-returned element is cached, saved and shown, and the text names
        // the roulette from the reward's first param as a string. Closing the box runs
        // OnClickBackInner, which closes the case, and then in user mode opens the player's own
        // roulette panel.
        UI.BlockInput();
        OverlayIconManager.Instance.setDelayMissionCompleteShow = true;

        new Packet.FriendRoulettePresent(rouletteId, friend.id).Send(
            (result) =>
            {
                string title = ST.Get("titleRoulettePresentSuccess");
                string message = string.Format(ST.Get("textRoulettePresentSuccess"), friend.name, ST.GetRouletteST((result.elem.rewardInfo.reward.param[0] as string)));

                CMessengerTalkElem talkElem = result.elem;
                MessengerManager.AddChatRoomItem(friend.id, talkElem);
                MessengerManager.SaveTalkElem(friend.id, talkElem);
                _talkingList.Add(talkElem);

                _gridEx.ScrollToBottom();

                UI.UnblockInput();
                UI.ShowMessageBox(title, message, null, null, null, null, null, null, delegate (int _button)
                {
                    OnClickBackInner();
                    // NOTE : 다른 사용자의 경우 돌릴 수 있는건 본인 룰렛이기 때문에 자기것 돌림.
                    if (!isMessengerMasterMode)
                    {
                        GetSendRewardRoulette(rouletteId);
                    }
                }, false);
            },
            null
        );
    }

    /// <summary>
    /// 보내기 성공 패킷을 받으면 호출되는 함수. 자신의 패널을 생성한다.
    /// </summary>
    /// <param name="selectedRouletteId"></param>
    public void GetSendRewardRoulette(string selectedRouletteId)
    {
        // Setting the Site state makes the back button close this roulette panel instead of
        // leaving the room. The completion callback passed to Init does nothing.
        var rewards = Def.rouletteDefinition.roulettes[selectedRouletteId].rewards;
        dialogState = ((int)DialogState.Site);
        _dialogRoulettePanel.gameObject.SetActive(true);
        _dialogRoulettePanel.Init(this, string.Empty, selectedRouletteId, rewards, (reward) =>
        {
        });
    }

    #endregion
    #region Reward Receive

    /// <summary>
    /// 메신저의 보상 수령 버튼을 누르면 호출 됨.
    /// </summary>
    /// <param name="talkContext"></param>
    private void OnClickReceive(MessengerTalkListItemContext talkContext)
    {
        // Reward handling is delegated to the current talk processor.
        messengerTalkProcessor.OnReceiveReward(talkContext);
    }

    /// <summary>
    /// 메신저 보상을 수령하면, 메신저 보상 내역에서 처리하는 부분.
    /// </summary>
    /// <param name="talkContext"></param>
    /// <param name="reward"></param>
    /// <param name="rewardApplyAnim"></param>
    public void OnReceiveMessengerReward(MessengerTalkListItemContext talkContext, CReward reward, bool rewardApplyAnim)
    {
        // Marks the reward received on the element, redraws the row and records the update by
        // talkListId. The reward panel appears only when rewardApplyAnim is true.
        talkContext.talkElem.rewardInfo.isReceived = true;
        talkContext.UpdateUI();

        MessengerManager.UpdateTalkElem(talkContext.friend.id, talkContext.talkElem.talkListId);

        if (rewardApplyAnim)
        {
            UI.Appear<SimpleRewardGetPanel>((panel) =>
            {
                panel.Init(new List<CReward>() { reward }, RewardFromType.Messenger);
            });
        }
    }

    /// <summary>
    /// 룰렛 수령 후 답장 메시지를 보내는 부분.
    /// </summary>
    /// <param name="reward"></param>
    public void SendThxMsg(CReward reward)
    {
        // The reply is shown and saved locally with the player as the speaker. It is sent to the
        // server only when the friend is not the messenger master, and unlike typed messages it is
        // not added to the chat room item.
        var msg = string.Format(ST.Get("formatRouletteThxMessage"), reward.GetRewardName());
        CMessengerTalkElem talkElem = CMessengerTalkElem.MakeForNormalElem(GameData.Account.id, msg);
        _talkingList.Add(talkElem);
        MessengerManager.SaveTalkElem(friend.id, talkElem);
        _gridEx.ScrollToBottom();
        if (!friend.IsMessengerMaster())
        {
            new Packet.MessengerSendMsg(friend.id, msg).Send(null, null);
        }
    }

    /// <summary>
    /// Adds a local-only message attributed to the friend, and nothing is sent to the server.
    /// </summary>
    public void SendAdminThxMsgForTutorial()
    {
        string msg = ST.Get("messengerTutorialAdminThxMsg");
        CMessengerTalkElem talkElem = CMessengerTalkElem.MakeForNormalElem(friend.id, msg);
        _talkingList.Add(talkElem);
        MessengerManager.SaveTalkElem(friend.id, talkElem);
    }
    
    public void SendTutorialRoulette()
    {
        // The server-returned talk is appended and saved only in the success callback.
        new Packet.TutorialRouletteGet().Send((result) => 
        {
            _talkingList.Add(result.talkElem);
            MessengerManager.SaveTalkElem(friend.id, result.talkElem);
        }, null);
    }

    #endregion
    #endregion

    #region MessengerChatSutionView Relatives 공용/인터페이스 호출 메서드

    /// <summary>
    /// MessengerChatInputView.OnEndEdit의 Action에  등록됨.
    /// </summary>
    /// <param name="text">채팅창의 내용</param>
    public void OnChatSubmitCallback(string text)
    {
        // DESC_ME : 관리자는 채팅 발송, 취소 불가능
        if (isMessengerMasterMode)
        {
            return;
        }

        // Follows the same path as OnSubmitTalk, but takes the text from the input view's callback
        // and scrolls to the bottom only after five end-of-frame waits instead of immediately.
        string inputedText = text.Trim();
        if (string.IsNullOrEmpty(inputedText))
        {
            return;
        }

        // 서버로 전송 요청
        new Packet.MessengerSendMsg(friend.id, inputedText).Send(null, null);

        CMessengerTalkElem talkElem = CMessengerTalkElem.MakeForNormalElem(GameData.Account.id, inputedText);

        _talkingList.Add(talkElem);
        MessengerManager.AddChatRoomItem(friend.id, talkElem);
        MessengerManager.SaveTalkElem(friend.id, talkElem);

        _solnetiaInput.text = string.Empty;

        StartCoroutine(ScrollToBottomAfterFrame(5));
    }

    /// <summary>
    /// Waits frameCnt end-of-frame yields before scrolling; a count of zero scrolls on the first
    /// step.
    /// </summary>
    private IEnumerator ScrollToBottomAfterFrame(int frameCnt)
    {
        for (int i = 0; i < frameCnt; i++)
        {
            yield return new WaitForEndOfFrame();
        }
        ScrollToBottom();
    }

    /// <summary>
    /// MessengerChatInputView.cancelButton 의 Action에  등록됨.
    /// </summary>
    public void OnChatCancelInputCallback()
    {
        // Discards the typed text and returns the view to the newest messages.
        _solnetiaInput.text = string.Empty;
        ScrollToBottom();
    }

    #endregion


    #region MessengerTalkPanel

    /// <summary>
    /// Asks for confirmation before blocking. On a successful block response the room is cleaned
    /// and closed, exactly as Back does from the Inner state.
    /// </summary>
    public void OnClickBlock()
    {
        UI.ShowMessageBox(
            ST.Get("titleBlockMsgUser"),
            string.Format(ST.Get("textBlockMsgUser"), friend.name),
            ST.Get("block"),
            () =>
            {
                new Packet.MessengerBlockUser(friend.id).Send(
                (result) =>
                {
                    Clean();
                    _parent.OnDisappearChatRoom();
                },
                null
                );
            },
            ST.Get("cancel"), null, null, null, null, false
        );
    }

    #endregion
}
