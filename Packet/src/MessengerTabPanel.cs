/*
 * Runs a tabbed messenger panel in which a numbered tab chooses which child body is shown and what
 * is loaded into it: played Kakao friends fetched asynchronously, followed game friends, chat
 * rooms plus a separate admin room, or a friend-add area with two sub-tabs of its own for
 * recommended or searched friends and for Kakao invites. Awake wires each ListItemSource binder so
 * rows receive their data and callbacks, OnEnable registers with the parent MessengerPanel, and
 * OnAppearStart reloads the current tab and subscribes for incoming messages until
 * OnDisappearFinish. Server packets and SDK callbacks fill the lists when they complete. The
 * tabType and friendAddTabType fields keep their values between appearances, so the panel reopens
 * on the last chosen tabs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class MessengerTabPanel : MonoBehaviour, IMessengerEventHandler, OnMessengerMessageRecievedListener
{
    // UI Instance
    [SerializeField]
    private GameObject _areaTab;
    [SerializeField]
    private GameObject _areaBody;
    [SerializeField]
    private ListItemSource kakaoFriendList;
    [SerializeField]
    private ListItemSource gameFriendList;
    [SerializeField]
    private ListItemSource chatList;
    [SerializeField]
    private ListItemSource friendSearchList;
    [SerializeField]
    private Text _kakaoFriendCnt;
    [SerializeField]
    private Text _gameFriendCnt;
    [SerializeField]
    private GameObject _kakaoFriendsLoading;
    [SerializeField]
    private GameObject _friendSearchLoading;
    [SerializeField]
    private GameObject _kakaoInviteLoading;
    [SerializeField]
    private PrefabLoader _adminChatRoomLoader;
    [SerializeField]
    private GameObject _areaFriendAddTab;
    [SerializeField]
    private GameObject _areaFriendAddBody;
    [SerializeField]
    private GameObject _areaNoSearchResult;
    [SerializeField]
    private InputField _friendSearchInput;
    [SerializeField]
    private Button _friendSearchBtn;
    [SerializeField]
    private Button _friendSearchRefreshIcon;
    [SerializeField]
    private GameObject _areaNoKakaoInviteeResult;
    [SerializeField]
    private ListItemSource _kakaoInviteRewards;
    [SerializeField]
    private ListItemSource _kakaoInviteFriends;
    [SerializeField]
    private Text _textKakaoInviteCnt;
    [SerializeField]
    private RemainTimeCounter _textKakaoRemainDailyLimitRemain;

    /// <summary>
    /// Found once in Awake with GetComponentInParent; OnEnable, the binders and the back button all
    /// go through it.
    /// </summary>
    protected MessengerPanel _parent;
    /// <summary>
    /// Admin chat row, created lazily the first time the Chatting tab opens and reused after that;
    /// while it is null, RenewMessengerAdminChatRoom does nothing.
    /// </summary>
    private MessengerChatListItemContext messengerAdminChatRoomContext;

    // Tab Type var
    TabType tabType;
    FriendAddTabType friendAddTabType;
    /// <summary>
    /// OnClickTab casts the clicked int to this enum and uses the same int as the child index of
    /// _areaTab and _areaBody, so the member order must match the child order (Kakao is 0, Search
    /// is 3).
    /// </summary>
    enum TabType
    {
        Kakao,
        GameFriend,
        Chatting,
        Search,
        Settings
    }

    /// <summary>
    /// Same index rule for the friend-add sub-tabs: RecommendedFriend is child 0 and KakaoInvite is
    /// child 1 of _areaFriendAddTab and _areaFriendAddBody.
    /// </summary>
    enum FriendAddTabType
    {
        RecommendedFriend,
        KakaoInvite
    }

    void Awake()
    {
        _parent = gameObject.GetComponentInParent<MessengerPanel>();

        // Rows are cast with "as", so a row prefab carrying a different context type gives null
        // and throws on the first field assignment.
        kakaoFriendList.Binder = (indexer, go, dataObject) =>
        {
            MessengerFriendListItemContext context = go as MessengerFriendListItemContext;
            context.friend = dataObject as CFriend;
            context.parent = _parent;
        };

        gameFriendList.Binder = (indexer, go, dataObject) =>
        {
            MessengerFriendListItemContext context = go as MessengerFriendListItemContext;
            context.friend = dataObject as CFriend;
            context.parent = _parent;
            // Only game-friend rows get a remove callback; after the unfollow succeeds, the
            // callback reloads the current tab.
            context.OnRemoveFriend = OnRemoveFriend;
        };

        chatList.Binder = (indexer, go, dataObject) =>
        {
            MessengerChatListItemContext context = go as MessengerChatListItemContext;
            context.chatRoom = dataObject as CChatRoomItem;
            context.newMsgCnt = MessengerManager.GetNewMsgCntByFriendId(context.friend.id);
            context.parent = _parent;
        };
        friendSearchList.Binder = (indexer, go, dataObject) =>
        {
            MessengerFriendSearchListItemContext context = go as MessengerFriendSearchListItemContext;
            context.friend = dataObject as CFriend;
            context.parent = _parent;
        };

        _kakaoInviteFriends.Binder = (indexer, go, dataObject) => 
        {
            MessengerKakaoInviteListItemContext context = go as MessengerKakaoInviteListItemContext;
            // The row keeps its list index so KakaoFriendInvite can later replace exactly this
            // entry in _kakaoInviteFriends.
            context.Index = indexer;
            context.data = (MessengerKakaoInviteListItemContext.DataPrototype)dataObject;
            context.OnClickInviteCallback = KakaoFriendInvite;
        };

        _kakaoInviteRewards.Binder = (indexer, go, dataObject) => 
        {
            KakaoInviteRewardListItemContext context = go as KakaoInviteRewardListItemContext;
            // Same for reward rows: the index doubles as the reward slot number that
            // OnClickKakaoInviteRewardGet sends to the server.
            context.Index = indexer;
            context.data = (KakaoInviteRewardListItemContext.DataPrototype)dataObject;
            context.OnClickGetRewardCallback = OnClickKakaoInviteRewardGet;
        };
    }

    void OnEnable()
    {
        _parent.RegisterMessengerEventHandler(this);
        _parent.SetTitle(ST.Get("defaultMessengerTitle"));
    }

    public void OnAppearStart()
    {
        // Reruns Init for the remembered tab, so data reloads on every appearance; on the first
        // show tabType is still its default, Kakao.
        OnClickTab((int)tabType);
        // Paired with UnsetInTabMenuListener in OnDisappearFinish, so OnMessageReceived fires only
        // while the panel is shown.
        MessengerManager.SetInTabMenuListener(this);
    }

    public void OnAppearFinish()
    {
    }

    public void OnDisappearFinish()
    {
        MessengerManager.UnsetInTabMenuListener();
    }

    public void OnClickBackInner()
    {
        _parent.OnClickDimmer();
    }

    void Init(TabType tabType)
    {
        switch (tabType)
        {
            case TabType.Kakao:
                // The loader is shown and old rows are cleared before the asynchronous fetch; the
                // callback adds the rows, writes the count and hides the loader again.
                SetKakaoLoading(true);
                kakaoFriendList.Clear();
                this.GatherContacts(list =>
                {
                    kakaoFriendList.AddRange(list);
                    _kakaoFriendCnt.text = string.Format(ST.Get("formatKakaoFriendCnt"), list.Count);
                    SetKakaoLoading(false);
                });
                break;
            case TabType.GameFriend:
                gameFriendList.Clear();
                gameFriendList.AddRange(GameData.Followings);
                // The format gets two arguments: the current number of followings and the
                // configured maximum number of game friends.
                _gameFriendCnt.text = string.Format(ST.Get("formatGameFriendCnt"), GameData.Followings.Count, Def.generalDefinition.friend.maxGameFriend);
                break;
            case TabType.Chatting:
                // EnsureLoad must run before GetObject; the row is fetched only once and then only
                // refreshed.
                _adminChatRoomLoader.EnsureLoad();
                if (messengerAdminChatRoomContext == null)
                {
                    messengerAdminChatRoomContext = _adminChatRoomLoader.GetObject<MessengerChatListItemContext>();
                    messengerAdminChatRoomContext.parent = _parent;
                }

                RenewMessengerAdminChatRoom(messengerAdminChatRoomContext);
                RenewNormalChatRooms();
                break;
            case TabType.Search:
                // The Search tab opens whichever friend-add sub-tab was chosen last.
                OnClickFriendAddTab((int)friendAddTabType);
                break;
            case TabType.Settings:
                break;
        }
    }

    void InitFriendAddTab(FriendAddTabType friendAddTabType)
    {
        switch (friendAddTabType)
        {
            case FriendAddTabType.RecommendedFriend:
                GetRecommendedFriends();
                break;
            case FriendAddTabType.KakaoInvite:
                StartCoroutine(UpdateKakaoInviteTabUI());
                break;
        }
    }

    /// <summary>
    /// Rebuilds one reward row per entry of rewardByKakaoInvite; the loop index i is also the
    /// reward slot that the account checks use for claimed and claimable state.
    /// </summary>
    void UpdateKakaoInviteRewardsUI()
    {
        _kakaoInviteRewards.Clear();
        for (var i = 0; i < Def.rewardDefinition.rewardByKakaoInvite.Count; ++i)
        {
            var rewardInfo = Def.rewardDefinition.rewardByKakaoInvite[i];
            var isRecved = GameData.Account.IsAlreadyRecvedKakaoInviteReward(i);
            var catGetReward = GameData.Account.CanGetRecvKakaoInviteReward(i);

            _kakaoInviteRewards.Add(new KakaoInviteRewardListItemContext.DataPrototype(rewardInfo.reward, alreadyBonusApplied: false, fromType: RewardFromType.KakaoInvite,
                alreadyGet: isRecved, canGetReward: catGetReward));
        }
    }

    /// <summary>
    /// Optionally waits, then redraws the invite count, the reward rows, the daily-limit countdown
    /// and the invitee list. When the daily limit is exceeded, every row is built with that flag,
    /// and when the countdown ends it restarts this coroutine after 3 seconds with no search
    /// filter.
    /// </summary>
    IEnumerator UpdateKakaoInviteTabUI(string searchString = null, float waitingSecs = 0.0f)
    {
        if (waitingSecs > 0.0f)
        {
            yield return new WaitForSeconds(waitingSecs);
        }

        SetKakaoInviteLoading(true);

        _textKakaoInviteCnt.text = string.Format(ST.Get("formatKakaoInviteCnt"), GameData.KakaoSendQuota.GetKakaoInviteCnt());

        UpdateKakaoInviteRewardsUI();

        var isDailyLimitExceeded = GameData.KakaoSendQuota.IsExceedDailySendLimit(CKakaoSendQuota.KakaoMsgType.Invite);
        _textKakaoRemainDailyLimitRemain.gameObject.SetActive(isDailyLimitExceeded);
        if (isDailyLimitExceeded)
        {
            // The countdown runs toward the next time sending is allowed; the first lambda formats
            // each tick, and the second runs once the time is reached.
            _textKakaoRemainDailyLimitRemain.Init(GameData.KakaoSendQuota.GetNextSendableDtmForDailyLimit(CKakaoSendQuota.KakaoMsgType.Invite), (span, text) =>
            {
                text.text = string.Format(ST.Get("formatKakaoinviteDailyLimitRemain"), ST.GetFormattedRemainTime(span));
            }, text =>
            {
                StartCoroutine(UpdateKakaoInviteTabUI(waitingSecs: 3.0f));
            }, true);
        }

        _kakaoInviteFriends.Clear();

        var contacts = PhoneInterface.authProvider.unplayedContacts;
        for (int i = 0; i < contacts.Count; ++i)
        {
            var friend = contacts[i];
            // A null or empty search keeps every unplayed contact; otherwise only names accepted
            // by Util.CustomStartsWith stay, e.g. "Ki" keeps "Kim".
            if (!searchString.IsNullOrEmpty() && !Util.CustomStartsWith(friend.name, searchString)) continue;

            _kakaoInviteFriends.Add(
                new MessengerKakaoInviteListItemContext.DataPrototype(friend.kakaoId, friend.name, friend.photoURL, friend.messageBlocked, isDailyLimitExceeded)
            );
        }
        // The empty-result area shows only when no contact passed the filter.
        _areaNoKakaoInviteeResult.SetActive(_kakaoInviteFriends.Count < 1);

        SetKakaoInviteLoading(false);

    }

    void RenewMessengerAdminChatRoom(MessengerChatListItemContext messengerAdminChatRoomContext)
    {
        if (messengerAdminChatRoomContext != null)
        {
            messengerAdminChatRoomContext.newMsgCnt = MessengerManager.GetNewMsgCntByFriendId(Def.messengerDefinition.messengerAdminId);
            messengerAdminChatRoomContext.chatRoom = MessengerManager.LoadMessengerAdminChatRoom();
        }
    }

    void RenewNormalChatRooms()
    {

        chatList.Clear();
        chatList.AddRange(MessengerManager.LoadChatRoomItems());
    }

    void SetMessengerAdminNewMsgCnt(GameObject area, int cnt)
    {
        if (cnt < 1)
        {
            area.SetActive(false);
        }
        else
        {
            area.SetActive(true);
            area.transform.Find("text").GetComponent<Text>().text = cnt.ToString();
        }
    }

    public void OnMessageReceived(string friendId, CMessengerTalkElem talkElem)
    {
        // The message is always stored first, so the chat data is current even when the visible
        // tab does not redraw.
        MessengerManager.AddChatRoomItem(friendId, talkElem);

        // Messages from the admin id refresh only the admin row, others only the normal room list,
        // and both happen only while the Chatting tab is visible.
        if (Def.messengerDefinition.messengerAdminId == friendId)
        {
            switch (tabType)
            {
                case TabType.Chatting:
                    RenewMessengerAdminChatRoom(messengerAdminChatRoomContext);
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (tabType)
            {
                case TabType.Kakao:
                    break;
                case TabType.GameFriend:
                    break;
                case TabType.Chatting:
                    RenewNormalChatRooms();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// num is used directly as a child index. Each child of _areaTab needs "Enable" and "Disable"
    /// children, and _areaBody needs at least as many children as _areaTab; for example, num 2
    /// shows body 2 and loads Chatting.
    /// </summary>
    public void OnClickTab(int num)
    {
        tabType = (TabType)num;

        for (int tabIndex = 0; tabIndex < _areaTab.transform.childCount; ++tabIndex)
        {
            var tab = _areaTab.transform.GetChild(tabIndex);

            // OnOff Tab
            tab.Find("Enable").gameObject.SetActive(tabIndex == num);
            tab.Find("Disable").gameObject.SetActive(tabIndex != num);

            // OnOff Body
            _areaBody.transform.GetChild(tabIndex).gameObject.SetActive(tabIndex == num);
        }


        // Loading runs after the visibility switch, so asynchronous fills land in a body that is
        // already shown.
        Init(tabType);
    }

    public void OnClickFriendAddTab(int num)
    {
        friendAddTabType = (FriendAddTabType)num;

        for (int tabIndex = 0; tabIndex < _areaFriendAddTab.transform.childCount; ++tabIndex)
        {
            var tab = _areaFriendAddTab.transform.GetChild(tabIndex);

            // OnOff Tab
            tab.Find("Enable").gameObject.SetActive(tabIndex == num);
            tab.Find("Disable").gameObject.SetActive(tabIndex != num);

            // OnOff Body
            _areaFriendAddBody.transform.GetChild(tabIndex).gameObject.SetActive(tabIndex == num);
        }

        InitFriendAddTab(friendAddTabType);
    }

    public void OnClickMaster()
    {
        _parent.InitChatRoom(Def.messengerDefinition.messengerAdminId);
    }

    public void OnRemoveFriend(CFriend friend)
    {
        new Packet.FriendUnfollowing(friend.id).Send(r =>
        {
            OnClickTab((int)tabType);
        });
    }

    /// <summary>
    /// While loading, the search and refresh buttons and the no-result area are hidden and old rows
    /// are cleared; false shows the no-result area again until FillFriends decides it from the
    /// results.
    /// </summary>
    void SetFriendSearchLoadingUI(bool isLoading)
    {
        _friendSearchLoading.SetActive(isLoading);
        _friendSearchRefreshIcon.gameObject.SetActive(!isLoading);
        _friendSearchBtn.gameObject.SetActive(!isLoading);
        _areaNoSearchResult.SetActive(!isLoading);

        if(isLoading)
        {
            friendSearchList.Clear();
        }
    }

    public void OnClickBtnRefresh()
    {
        GetRecommendedFriends();
    }

    /// <summary>
    /// An empty search asks the server for recommendations, otherwise for a name search; both
    /// responses go through FillFriends.
    /// </summary>
    void GetRecommendedFriends(string searchString = null)
    {
        SetFriendSearchLoadingUI(true);

        if (searchString.IsNullOrEmpty())
        {
            new Packet.FriendRecommendGet().Send(r =>
            {
                FillFriends(r.friends);
            });
        }
        else
        {
            new Packet.FriendSearch(searchString).Send(r =>
            {
                FillFriends(r.friends);
            });
        }
    }

    public void OnClickFriendSearch()
    {
        var searchString = _friendSearchInput.text;
        // Whitespace-only input becomes null, which means recommendations or an unfiltered invitee
        // list.
        if (searchString == null || searchString.Trim().Length < 1) searchString = null;

        if(friendAddTabType == FriendAddTabType.RecommendedFriend)
        {
            GetRecommendedFriends(searchString);
        }
        else if(friendAddTabType == FriendAddTabType.KakaoInvite)
        {
            SetKakaoInviteLoading(true);
            StartCoroutine(UpdateKakaoInviteTabUI(searchString));
        }
    }

    void FillFriends(List<CFriend> list)
    {
        // A response that arrives after the user left the Search tab is dropped, and the search
        // loading UI is left as it was.
        if (tabType != TabType.Search) return;

        SetFriendSearchLoadingUI(false);

        if(list.IsNullOrEmpty())
        {
            friendSearchList.Clear();
            _areaNoSearchResult.SetActive(true);
        }
        else
        {
            // Removes the player's own entry, only the first match, from the received list itself;
            // e.g. [A, self, B] becomes [A, B].
            var selfIndex = -1;
            for (var i = 0; i < list.Count; ++i)
            {
                if (list[i].id == GameData.Account.id)
                {
                    selfIndex = i;
                    break;
                }
            }
            if (selfIndex > -1) list.RemoveAt(selfIndex);

            _areaNoSearchResult.SetActive(false);
            friendSearchList.Clear();
            friendSearchList.AddRange(list);
        }
    }

    void SetKakaoLoading(bool isLoading)
    {
        _kakaoFriendsLoading.SetActive(isLoading);
        _kakaoFriendCnt.gameObject.SetActive(!isLoading);
    }

    void SetKakaoInviteLoading(bool isLoading)
    {
        // The invite loader also hides _friendSearchBtn, which the friend search shares.
        _friendSearchBtn.gameObject.SetActive(!isLoading);

        _kakaoInviteLoading.SetActive(isLoading);
    }

    void GatherContacts(Action<List<CKakaoFriend>> callback)
    {
        PhoneInterface.snsProvider.GetPlayedKakaoFriends(callback);
    }

    /// <summary>
    /// After the user confirms, input stays blocked while the Kakao SDK sends; on success the
    /// invite is reported to the server, and if the daily limit is now reached the whole list is
    /// rebuilt, else only row index is replaced and the count and rewards are redrawn. An SDK
    /// failure only unblocks input.
    /// </summary>
    void KakaoFriendInvite(string kakaoId, string name, int index)
    {
        var title = ST.Get("titleConfirmSendKakaoInvite");
        var body = string.Format(ST.Get("textConfirmSendKakaoInvite"), name);

        UI.ShowMessageBox(title, body, null, () =>
        {
            UI.BlockInput();
            PhoneInterface.snsProvider.SendInvite(kakaoId, () =>
            {
                UI.UnblockInput();
                new Packet.KakaoInviteReport(kakaoId).Send(r =>
                {
                    UI.ShowMessageBoxST("CompleteSendKakaoInvite");
                    if(GameData.KakaoSendQuota.IsExceedDailySendLimit(CKakaoSendQuota.KakaoMsgType.Invite))
                    {
                        OnClickFriendSearch();
                    }
                    else
                    {
                        var listItemData = (MessengerKakaoInviteListItemContext.DataPrototype)_kakaoInviteFriends[index];
                        // Builds the replacement from the old row through its copy constructor;
                        // index comes from the binder, so the list must not have been rebuilt
                        // since.
                        _kakaoInviteFriends[index] = new MessengerKakaoInviteListItemContext.DataPrototype(listItemData);
                        _textKakaoInviteCnt.text = string.Format(ST.Get("formatKakaoInviteCnt"), GameData.KakaoSendQuota.GetKakaoInviteCnt());

                        UpdateKakaoInviteRewardsUI();
                    }
                });
            }, failReason =>
            {
                UI.UnblockInput();
            });
        }, ST.Get("cancel"));
    }

    void OnClickKakaoInviteRewardGet(int index)
    {
        // A local check runs first so that an unclaimable slot never reaches the server.
        if(!GameData.Account.CanGetRecvKakaoInviteReward(index))
        {
            UI.ShowMessageBoxST("CantGetKakaoInviteReward");
            return;
        }

        new Packet.KakaoInviteRewardGet(index).Send(r =>
        {
            UI.Appear<SimpleRewardGetPanel>(p =>
            {
                p.Init(new List<CReward>() { r.reward }, RewardFromType.KakaoInvite, true);
            }, blockInput: true);

            var rewardData = (KakaoInviteRewardListItemContext.DataPrototype)_kakaoInviteRewards[index];
            // On success the row is swapped for a copy marked alreadyGet, so it redraws as
            // claimed.
            _kakaoInviteRewards[index] = new KakaoInviteRewardListItemContext.DataPrototype(rewardData, alreadyGet: true);
        });
    }
}
