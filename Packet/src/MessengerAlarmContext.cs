/*
 * Pops up a short notice for each incoming messenger message while the messenger panel is in its
 * Tab state, or not yet reported. It registers itself with MessengerManager in Awake, resolves the
 * sender asynchronously, then fills in either a profile picture with the text or a reward icon
 * with a formatted line. Every message pushes the expiry time forward, and a single polling
 * coroutine hides the box once that time passes. Clicking the box opens the messenger panel, going
 * straight to the last sender's chat room once the Messenger tutorial is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessengerAlarmContext : MonoBehaviour, OnMessengerMessageRecievedListener
{
    [SerializeField] Text _msg;

    [SerializeField]  Text _name;
    [SerializeField]  SnsProfileImageLoader _profileLoader;
    [SerializeField] Transform _areaReward;

    CanvasGroup _msgBoxCanvasGroup;

    /// <summary>
    /// Moment after which the polling coroutine hides the box; each shown message moves it
    /// CHAT_SHOW_SECS ahead.
    /// </summary>
    DateTime expireDtm = Util.SyncUtcNow;

    float CHAT_SHOW_SECS = 3.0f;
    /// <summary>
    /// Starts true so messages show before any panel state arrives; only the Tab state keeps it
    /// true.
    /// </summary>
    bool isRightAlign = true;

    public float showUpSpeed = 1.2f;
    public float showWaitSeconds = 4.0f;
    public float hideDownSpeed = 0.3f;

    void Awake()
    {
        MessengerManager.SetShowMsgListener(this);
        MessengerManager.SetOnchangeMessengerPanelStateCallback(OnChangeMessengerPanelState);

        // The inactive flag lets a CanvasGroup be found even when its object starts hidden.
        _msgBoxCanvasGroup = GetComponentInChildren<CanvasGroup>(true);
        _msgBoxCanvasGroup.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        HideMsgBox();
    }

    private void OnChangeMessengerPanelState(MessengerPanelState state)
    {
        isRightAlign = state == MessengerPanelState.Tab;
        if (!isRightAlign)
        {
            HideMsgBox();
        }
    }

    public void OnMessageReceived(string friendAccountId, CMessengerTalkElem talkElem)
    {
        if (isRightAlign)
        {
            ShowReceivedMessage2(friendAccountId, talkElem);
        }
    }

    /// <summary>
    /// Static, so every instance shares the last resolved sender; the click handler opens this
    /// friend's chat room.
    /// </summary>
    private static CFriend currentFriend;

    private void ShowReceivedMessage2(string friendAccountId, CMessengerTalkElem talkElem)
    {
        // Messages whose sender lookup yields null are dropped without showing anything.
        GameData.GetFriendById(friendAccountId, (friend) =>
        {
            if (friend != null)
            {
                currentFriend = friend;
                SetText(friend, talkElem);
            }
        });
    }

    bool isHideManagerActive = false;
    IEnumerator StartHideChatManager()
    {
        isHideManagerActive = true;

        // Checks every 0.3 seconds rather than waiting once, so messages arriving meanwhile extend
        // the display time instead of starting another timer.
        while (true)
        {
            yield return new WaitForSeconds(0.3f);
            if (expireDtm < Util.SyncUtcNow)
            {
                HideMsgBox();
                break;
            }
        }

        isHideManagerActive = false;
    }

    void SetText(CFriend f, CMessengerTalkElem talkElem)
    {
        _msgBoxCanvasGroup.gameObject.SetActive(true);

        var name = f.name;
        _name.text = name;

        // True when the message carries no reward: the profile image and text show, and the reward
        // area is hidden.
        bool isMessageReward = talkElem.rewardInfo == null || talkElem.rewardInfo.reward == null;

        _profileLoader.gameObject.SetActive(isMessageReward);
        _areaReward.gameObject.SetActive(!isMessageReward);

        if (isMessageReward)
        {
            _profileLoader.InitWithFriend(f, false);
            _msg.text = talkElem.msg;
        }
        else
        {

            var reward = talkElem.rewardInfo.reward;

            string rewardName = reward.GetRewardName();
            string message = string.Format(ST.Get("formatMessengerPresentReceive"), name, rewardName);
            _msg.text = message;


            for (int i = 0; i < _areaReward.childCount; i++)
            {
                var child = _areaReward.GetChild(i);
                // Reward icons are picked by matching child object names to the reward type's enum
                // name, so those names must be kept in step.
                child.gameObject.SetActive(child.name == reward.type.ToString());
            }

            if (talkElem.rewardInfo.reward.type == RewardType.roulette)
            {
                string grade = reward.GetRouletteGrade();
                // The roulette icon holds one child per grade, named exactly as GetRouletteGrade
                // returns.
                var parent = _areaReward.Find("roulette");
                for (int i = 0; i < parent.childCount; i++)
                {
                    var child = parent.GetChild(i);
                    child.gameObject.SetActive(child.name == grade);
                }
            }
        }

        // Example: a message at 12:00:00 and another at 12:00:02 keep the box up until about
        // 12:00:05, up to 0.3 seconds later.
        expireDtm = Util.SyncUtcNow + TimeSpan.FromSeconds(CHAT_SHOW_SECS);

        // The flag keeps only one polling coroutine running; later messages only move expireDtm.
        if (!isHideManagerActive)
        {
            StartCoroutine(StartHideChatManager());
        }
    }

    private void HideMsgBox()
    {
        _msgBoxCanvasGroup.gameObject.SetActive(false);
    }

    public void OnClickMessageBox()
    {
        if (GameData.Account.CheckTutorialDone("Messenger"))
        {
            UI.Appear<MessengerPanel>((p) =>
            {
                p.InitChatRoom(currentFriend);
            }, null, null, true);
        }
        else
        {
            UI.Appear<MessengerPanel>(null, null, null, true);
        }
    }

    public void OnClickMessageBoxCloseBtn()
    {
        HideMsgBox();
    }
}
