/*
 * Lets the player share a shot with a Kakao friend or a Kakao group chat, then claims a share
 * reward from the server. InitByTexturePath stores what to share and opens the friend tab. Each
 * tab starts a coroutine that fetches its list from snsProvider, waits frame by frame for the
 * callback, then fills the list along with that tab's daily-quota state. A row's boast button
 * leads to a confirmation box and then the send call. AfterSuccessShare requests the reward, shows
 * the result, and rebuilds the tab. Input stays blocked from the send until the reward reply or
 * the send failure.
 */
using Seltaria;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SNSShareDialog : ModalPanel
{
    [SerializeField]
    private GameObject _areaTab;
    [SerializeField]
    private GameObject _areaBody;
    [SerializeField]
    private GameObject _loadingObj;
    [SerializeField]
    private Text _textNoKakaoFriends;
    [SerializeField]
    private Text _textNoGroupChats;
    [SerializeField]
    private ListItemSource _kakaoFriends;
    [SerializeField]
    private ListItemSource _groupChats;

    [SerializeField]
    private RemainTimeCounter _remainTime;

    /// <summary>
    /// Set only by InitByTexturePath, which must run before any send. Friend sends use texturePath
    /// with shareMsgKey; group sends use only pictorialUrl, which is null unless the caller passes
    /// one.
    /// </summary>
    private string texturePath;
    private string shareMsgKey;
    private string pictorialUrl;
    /// <summary>
    /// Only Pictorial allows the group tab. The value is also passed to the reward packet as the
    /// reason for the share.
    /// </summary>
    private ShareReason shareReason = ShareReason.Pictorial;

    public enum ShareReason
    {
        Pictorial,
        Contest,
        MyBag,
    }

    protected override void Awake()
    {
        base.Awake();

        // Each row is cast to KakaoFriendListItemContext and gets its data. Its boast button is
        // routed to the confirmation step for friends.
        this._kakaoFriends.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
        {
            KakaoFriendListItemContext kakaoFriendListItemContext = gameObject as KakaoFriendListItemContext;
            kakaoFriendListItemContext.data = (dataObject as KakaoFriendListItemContext.DataPrototype);
            kakaoFriendListItemContext.OnClickBoastCallback = new Action<string, string>(this.OnClickBoastToFriend);
        };
        
        // Same wiring for group rows, whose boast button goes to the group confirmation step.
        this._groupChats.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
        {
            KakaoGroupChatListItemContext kakaoGroupChatListItemContext = gameObject as KakaoGroupChatListItemContext;
            kakaoGroupChatListItemContext.data = (dataObject as KakaoGroupChatListItemContext.DataPrototype);
            kakaoGroupChatListItemContext.OnClickBoastCallback = new Action<string, string>(this.OnClickBoastToGroup);
        };
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();

        // If ContestFinalElectionPanel is open under this dialog, it refreshes its share UI when
        // this dialog starts closing.
        PanelContext panelInStack = UI.GetPanelInStack<ContestFinalElectionPanel>();
        if (panelInStack != null)
        {
            (panelInStack as ContestFinalElectionPanel).RefreshSNSShareUI();
        }
    }

    public void InitByTexturePath(string texturePath, string shareMsgKey, ShareReason shareReason, string pictorialUrl = null)
    {
        this.texturePath = texturePath;
        this.shareMsgKey = shareMsgKey;
        this.shareReason = shareReason;
        this.pictorialUrl = pictorialUrl;

        // Tab 0 is allowed for every ShareReason, so opening always succeeds.
        OnClickTab(0);
    }

    public void OnClickTab(int tabNum)
    {
        // Contest and MyBag shares can go only to friends. For example, with shareReason Contest
        // and tabNum 1, the message box is shown and the current tab stays as it was.
        if (shareReason != ShareReason.Pictorial && tabNum != 0)
        {
            UI.ShowMessageBoxST("CantShareToGroupChatContest", null, false, null, null, false);
            return;
        }

        // Child i of _areaTab needs "Enabled" and "Disabled" children, and _areaBody needs a child
        // at the same index i. The selected tab shows Enabled and its body; every other tab shows
        // Disabled.
        int num = this._areaTab.transform.childCount;
        for (int i = 0; i < num; i++)
        {
            Transform child = this._areaTab.transform.GetChild(i);
            child.Find("Enabled").gameObject.SetActive(i == tabNum);
            child.Find("Disabled").gameObject.SetActive(i != tabNum);
            this._areaBody.transform.GetChild(i).gameObject.SetActive(i == tabNum);
        }
        switch (tabNum)
        {
            case 0:
                UpdateFriendTabUI();
                return;
            case 1:
                UpdateGroupTabUI();
                return;
        }
        // Any tabNum other than 0 or 1 throws. By then the loop above has already switched the
        // visuals.
        throw new Exception("undefined tab num! " + tabNum);
    }

    private void ShowLoadingPane(bool isShow)
    {
        this._loadingObj.SetActive(isShow);
    }

    /// <summary>
    /// 플레이어 친구 탭 
    /// </summary>
    private void UpdateFriendTabUI()
    {
        StartCoroutine(_UpdateFriendTabUI(0f));
    }

    /// <summary>
    /// A waitingSecs above zero is used only by the countdown-expiry restart, which rebuilds the
    /// tab 3 seconds later.
    /// </summary>
    private IEnumerator _UpdateFriendTabUI(float waitingSecs = 0f)
    {
        if (waitingSecs > 0f)
        {
            yield return new WaitForSeconds(waitingSecs);
        }

        // Blocking and the loading pane pair with the unblock and hide at the end. The list is
        // cleared first, so the old rows are gone while fetching.
        UI.BlockInput();
        ShowLoadingPane(true);

        _kakaoFriends.Clear();

        bool waiting = true;
        List<CKakaoFriend> kakaoFriends = null;
        // The callback-based fetch becomes a coroutine wait: the flag is polled once per frame.
        // The input block lasts until the callback fires.
        PhoneInterface.snsProvider.GetPlayedKakaoFriends(delegate(List<CKakaoFriend> list)
        {
            kakaoFriends = list;
            waiting = false;
        });
        while (waiting)
        {
            yield return null;
        }

        this._textNoKakaoFriends.gameObject.SetActive(kakaoFriends.Count < 1);

        // The Msg daily quota decides whether the countdown is shown. The same flag goes into
        // every friend row.
        bool isDailySendLimitExceeded = GameData.KakaoSendQuota.IsExceedDailySendLimit(CKakaoSendQuota.KakaoMsgType.Msg);
        this._remainTime.gameObject.SetActive(isDailySendLimitExceeded);
        if (isDailySendLimitExceeded)
        {
            this._remainTime.Init(GameData.KakaoSendQuota.GetNextSendableDtmForDailyLimit(CKakaoSendQuota.KakaoMsgType.Msg), delegate (TimeSpan span, Text t)
            {
                t.text = string.Format(ST.Get("formatKakaoMsgDailyLimitRemain"), ST.GetFormattedRemainTime(span));
            }, delegate (Text t)
            {
                // When the countdown reaches zero, the friend tab is rebuilt after 3 seconds.
                StartCoroutine(_UpdateFriendTabUI(3f));
            }, true);
        }

        for (int i = 0; i < kakaoFriends.Count; i++)
        {
            CKakaoFriend data = kakaoFriends[i];
            this._kakaoFriends.Add(new KakaoFriendListItemContext.DataPrototype(data, isDailySendLimitExceeded));
        }

        ShowLoadingPane(false);
        UI.UnblockInput();
    }

    /// <summary>
    /// 그룹채팅 탭
    /// </summary>
    private void UpdateGroupTabUI()
    {
        StartCoroutine(_UpdateGroupTabUI(0f));
    }

    /// <summary>
    /// Mirrors the friend-tab coroutine, but fetches group chat rooms and checks the Group quota
    /// instead of the Msg quota.
    /// </summary>
    private IEnumerator _UpdateGroupTabUI(float waitingSecs = 0f)
    {
        if (waitingSecs > 0f)
        {
            yield return new WaitForSeconds(waitingSecs);
        }

        UI.BlockInput();
        ShowLoadingPane(true);

        _groupChats.Clear();

        bool waiting = true;
        List<SNSProvider.CKakaoChatRoom> kakaoChatRooms = null;
        PhoneInterface.snsProvider.GetKakaoGroupChatRooms(delegate(List<SNSProvider.CKakaoChatRoom> list)
        {
            kakaoChatRooms = list;
            waiting = false;
        });
        while (waiting)
        {
            yield return null;
        }

        // A null list and an empty list both count as no rooms. The "no group chats" label is then
        // shown and no rows are added.
        bool hasKakaoChatRooms = !kakaoChatRooms.IsNullOrEmpty();

        this._textNoGroupChats.gameObject.SetActive(!hasKakaoChatRooms);

        bool isDailySendLimitExceeded = GameData.KakaoSendQuota.IsExceedDailySendLimit(CKakaoSendQuota.KakaoMsgType.Group);
        this._remainTime.gameObject.SetActive(isDailySendLimitExceeded);
        if (isDailySendLimitExceeded)
        {
            this._remainTime.Init(GameData.KakaoSendQuota.GetNextSendableDtmForDailyLimit(CKakaoSendQuota.KakaoMsgType.Group), delegate (TimeSpan span, Text t)
            {
                t.text = string.Format(ST.Get("formatKakaoGroupDailyLimitRemain"), ST.GetFormattedRemainTime(span));
            }, delegate (Text t)
            {
                // When the group countdown ends, the group tab is rebuilt after 3 seconds.
                StartCoroutine(_UpdateGroupTabUI(3f));
            }, true);
        }

        if (hasKakaoChatRooms)
        {
            for (int i = 0; i < kakaoChatRooms.Count; i++)
            {
                SNSProvider.CKakaoChatRoom data = kakaoChatRooms[i];
                this._groupChats.Add(new KakaoGroupChatListItemContext.DataPrototype(data, isDailySendLimitExceeded));
            }
        }

        ShowLoadingPane(false);
        UI.UnblockInput();
    }

    /// <summary>
    /// Nothing is sent until the player presses OK. Cancel closes the box with no action.
    /// </summary>
    private void OnClickBoastToFriend(string roomId, string name)
    {
        string title = ST.Get("titleKakaoBoastToFriendConfirm");
        string message = string.Format(ST.Get("textKakaoBoastToFriendConfirm"), name);

        UI.ShowMessageBox(title, message, ST.Get("buttonOK"), delegate
        {
            _OnClickBoastToFriend(roomId, name);
        }, ST.Get("cancel"), null, null, null, null, false);
    }

    private void _OnClickBoastToFriend(string roomId, string name)
    {
        // Unblocked by AfterSuccessShare when the reward reply arrives, or by OnMsgFailure.
        UI.BlockInput();
        PhoneInterface.snsProvider.SendImageMessage(roomId, texturePath, shareMsgKey, delegate ()
        {
            this.AfterSuccessShare(CKakaoSendQuota.KakaoMsgType.Msg, this.shareReason, roomId);
        }, OnMsgFailure);
    }

    private void OnClickBoastToGroup(string roomId, string name)
    {
        string title = ST.Get("titleKakaoBoastToGroupConfirm");
        string message = string.Format(ST.Get("textKakaoBoastToGroupConfirm"), name);

        UI.ShowMessageBox(title, message, ST.Get("buttonOK"), delegate
        {
            _OnClickBoastToGroup(roomId, name);
        }, ST.Get("cancel"), null, null, null, null, false);
    }

    private void _OnClickBoastToGroup(string roomId, string name)
    {
        UI.BlockInput();
        // Group shares send pictorialUrl rather than the image file at texturePath.
        PhoneInterface.snsProvider.SendGroupMessage(roomId, pictorialUrl, delegate ()
        {
            this.AfterSuccessShare(CKakaoSendQuota.KakaoMsgType.Group, this.shareReason, roomId);
        }, OnMsgFailure);
    }

    /// <summary>
    /// The failure reason is not shown. This only releases the input block taken before the send.
    /// </summary>
    private void OnMsgFailure(string reason)
    {
        UI.UnblockInput();
    }

    /// <summary>
    /// Releases the input block, then passes the SDK error to AuthProvider.OnSDKFailure with an
    /// empty completion.
    /// </summary>
    private void OnSDKFailure(int errorCode, string errorMsg, Dictionary<string, object> otherInfos)
    {
        UI.UnblockInput();
        AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos, true, delegate ()
        {
        });
    }

    /// <summary>
    /// kakaoId receives the room id of the friend or group that was sent to.
    /// </summary>
    private void AfterSuccessShare(CKakaoSendQuota.KakaoMsgType type, ShareReason shareReason, string kakaoId)
    {
        new Packet.KakaoShareRewardGet(type, shareReason, kakaoId).Send(delegate (Packet.KakaoShareRewardGet.ReceiveData r)
        {
            UI.UnblockInput();
            // If a reward is present, the reward panel opens and the completion message appears
            // when it closes. If not, the completion message appears right away.
            if (r.reward != null)
            {
                UI.Appear<SimpleRewardGetPanel>(delegate (SimpleRewardGetPanel p)
                {
                    List<CReward> list = new List<CReward>();
                    list.Add(r.reward);
                    p.Init(list, RewardFromType.KakaoShare, true);
                }, delegate (SimpleRewardGetPanel p)
                {
                    UI.ShowMessageBoxST("KakaoBoastComplete", null, false, null, null, false);
                }, null, true);
            }
            else
            {
                UI.ShowMessageBoxST("KakaoBoastComplete", null, false, null, null, false);
            }

            // The tab matching the message type is rebuilt whether or not a reward came back, so
            // the quota countdown and rows reflect the new send.
            if (type == CKakaoSendQuota.KakaoMsgType.Msg)
            {
                UpdateFriendTabUI();
            }
            else
            {
                UpdateGroupTabUI();
            }
        }, null);
    }
}
