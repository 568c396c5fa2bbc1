/*
 * Drives one contest player icon: its avatar or bot image, labels, rank text, emoticons, chat
 * balloon, and timed animations for appearing, disappearing, hopping, dropping and bouncing. Each
 * animation is an IconAnimInfo record that RegisterAnim puts in a pending list, and the owner must
 * call UpdateUI every frame to activate pending records, advance each by elapsed time and drop
 * finished ones. RegisterAnim also settles conflicts between animation kinds before queuing. The
 * chat balloon has a left and a right panel chosen by currentPosition (0 or 1), and
 * OnChangeLRPosition carries an active message across when the side changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ContestPlayerIconContext : MonoBehaviour {

    /// <summary>
    /// Tags each animation by kind so RegisterAnim and the stop and query helpers can find it.
    /// </summary>
    private enum AnimType {
        Idle,
        Appear,
        Disappear,
        Drop,
        Moving,
        Bounce,
        Emoticon,
        Chat,
    }

    [SerializeField]
    GameObject _emoticons;

    [SerializeField]
    GameObject _talk;

    [SerializeField]
    GameObject _botIcon;

    [SerializeField]
    Text _rankText;

    [SerializeField]
    GameObject _isJudgeLabel;

    [SerializeField]
    GameObject _isAILabel;

    [SerializeField]
    GameObject _profilePos;

    [SerializeField]
    private SnsProfileImageLoader _snsProfileImage;

    private string accountId;

    private float myDesignatedYPos;
    private int currentPosition;

    /// <summary>
    /// Index 0 is the "forLeft" panel and index 1 "forRight", filled in Awake; baloons and
    /// canvasGroups use the same indices.
    /// </summary>
    private GameObject[] talkPanels = new GameObject[2]; 
    private Text[] baloons = new Text[2]; 

    private CanvasGroup[] canvasGroups = new CanvasGroup[2];

    public Action<string> onClickPlayerIconCallback;

    public Action<string> onClickFriendAddBtn;

    /// <summary>
    /// One timed animation; ApplyAnim takes progress r = (Time.time - startTime) / duration, capped
    /// at 1, passes the eased r to applyFunc, and at r &gt;= 1 marks itself finished and calls
    /// finishFunc once. Example: startTime 10, duration 0.6, Time.time 10.3 gives r = 0.5.
    /// </summary>
    private class IconAnimInfo {
        public float startTime;
        public AnimType animType;
        public float duration;
        public Action<float> applyFunc;
        public Func<float, float> easeFunc;
        public Action finishFunc;

        /// <summary>
        /// Once set, ApplyAnim returns true without applying anything, so ForceStop removes a
        /// record on the next UpdateUI without running its finishFunc.
        /// </summary>
        private bool isFinished;
        public bool ApplyAnim() {
            if (isFinished) {
                return true;
            }
            var r = Math.Min((Time.time - startTime) / duration, 1);
            // Negative progress means startTime still lies ahead because of waitSecs, so nothing
            // is applied yet.
            if (r < 0) {
                return false;
            }
            var er = easeFunc != null ? easeFunc(r) : r;
            applyFunc.CallIfNotNull(er);
            if (r >= 1) {
                isFinished = true;
                finishFunc.CallIfNotNull();
            }

            return isFinished;
        }

        public void ForceStop() {
            this.isFinished = true;
        }
    }

    private List<IconAnimInfo> aniList = new List<IconAnimInfo>();
    /// <summary>
    /// Registrations land here, including those made from finish callbacks during UpdateUI's loop,
    /// so aniList is never modified while enumerated.
    /// </summary>
    private List<IconAnimInfo> aniListWillBeAppend = new List<IconAnimInfo>();
    private List<IconAnimInfo> willBeRemovedAniList = new List<IconAnimInfo>();

    private bool isAI;

    private void Awake() {
        talkPanels[0] = _talk.transform.Find("forLeft").gameObject;
        talkPanels[1] = _talk.transform.Find("forRight").gameObject;
        for (int i = 0; i < talkPanels.Length; i++) {
            canvasGroups[i] = talkPanels[i].GetComponent<CanvasGroup>();
            baloons[i] = talkPanels[i].transform.Find("baloon"+"/text").GetComponent<Text>();            
        }
    }

    public void UpdateUI() {
        // Pending records are moved in first, so an animation registered since the last call gets
        // its first step in this call.
        aniList.AddRange(aniListWillBeAppend);
        aniListWillBeAppend.Clear();
        foreach (var item in aniList) {
            if (item.ApplyAnim()) {
                willBeRemovedAniList.Add(item);
            }
        }
        foreach (var item in willBeRemovedAniList) {
            aniList.Remove(item);
        }
        if (willBeRemovedAniList.Count > 0) {
            willBeRemovedAniList.Clear();
        }
    }

    public void Init(CContestGameRoom.Member player, Action<string> onClickPlayerIconCallback = null
        , Action<string> onClickFriendAddBtn = null) {

        accountId = player.ownerId;
        isAI = player.isNPC;
        // isBot marks a judge while isNPC marks an AI player; the AI label below shows only for an
        // NPC that is not a judge.
        var isJudge = player.isBot;

        if (isAI) {
            _botIcon.SetActive(true);
            _profilePos.SetActive(false);
        }
        else {
            _botIcon.SetActive(false);
            _profilePos.SetActive(true);
            if (player.profileImageInfo != null) {
                _snsProfileImage.InitWithProfileImageInfo(player.ownerId, (RankingListItemContext.ProfileImageInfo)player.profileImageInfo);
            }
        }
        _isAILabel.SetActive(isAI && !isJudge);
        _isJudgeLabel.SetActive(isJudge);
        _rankText.gameObject.SetActive(false);

        this.onClickPlayerIconCallback = onClickPlayerIconCallback;
        this.onClickFriendAddBtn = onClickFriendAddBtn;
    }

    /// <summary>
    /// Stops only the first active record of that kind.
    /// </summary>
    private void ForceStopAnim(AnimType animType) {
        foreach (var item in aniList) {
            if (item.animType == animType) {
                item.ForceStop();
                break;
            }
        }
    }

    private void ForceStopAnimExclude(AnimType exclude) {
        ForceStopAnimExcludes(new List<AnimType>() {
            exclude
        });
    }

    private void ForceStopAnimExcludes(List<AnimType> excludeLists = null) {
        foreach (var item in aniList) {
            if (excludeLists != null && excludeLists.Contains(item.animType)) {
                continue;
            }
            item.ForceStop();
        }
    }

    private bool HasAnimType(AnimType animType) {
        foreach (var item in aniList) {
            if (item.animType == animType) {
                return true;
            }
        }
        return false;
    }

    private void RegisterAnim(AnimType animType, float duration, Action<float> applyFunc, Func<float, float> easeFunc = null
            , Action finishCallback = null, float waitSecs = 0) {
        var info = new IconAnimInfo();
        info.animType = animType;
        info.duration = duration;
        info.startTime = Time.time + waitSecs;
        info.easeFunc = easeFunc;
        info.applyFunc = applyFunc;
        info.finishFunc = finishCallback;

        // Disappear stops every active animation; Moving stops all but Emoticon and Chat; a new
        // Chat stops the old one. These checks see only aniList, not records still pending.
        if (animType == AnimType.Disappear) {
            ForceStopAnimExcludes();
        }
        else if (animType == AnimType.Moving) {
            ForceStopAnimExcludes(new List<AnimType>() { AnimType.Emoticon, AnimType.Chat });
        }
        else if (animType == AnimType.Chat) {
            ForceStopAnim(AnimType.Chat);
        }
        else if (animType == AnimType.Idle) {
            // Idle is queued only when no other animation is active.
            if (aniList.Count > 0) {
                return;
            }
        }
        aniListWillBeAppend.Add(info);
    }

    public void AnimIconAppear(float durationSecs, int curPos) {
        currentPosition = curPos;
        OnChangeLRPosition(curPos);

        var trans = gameObject.transform;
        var from = trans.localScale;
        var to = Vector3.one;

        RegisterAnim(AnimType.Appear, durationSecs, r => {
            var nowResult = Vector3.Lerp(from, to, r);
            trans.localScale = nowResult;
        }, Util.EaseOutElastic, () => {
            trans.localScale = to;
        });
    }


    public void AnimIconDisappear(float durationSecs) {
        var trans = gameObject.transform;
        var from = trans.localScale;
        var to = Vector3.zero;
        RegisterAnim(AnimType.Disappear, durationSecs, r => {
            var nowResult = Vector3.Lerp(from, to, r);
            trans.localScale = nowResult;
            
        }, Util.ExpoEaseOut, () => {
            // Runs when the shrink finishes: releases the profile image, then destroys the icon.
            this.Dispose();
            Destroy(trans.gameObject);
        });
    }

    public bool AnimIconMove (Vector3 to, float duration, Action<string> callback = null) {
        var trans = gameObject.transform;
        // Returns false without animating when a hop is already running or the x target equals the
        // current x.
        if (HasAnimType(AnimType.Moving) || trans.localPosition.x == to.x) {
            return false;
        }
        var from = trans.localPosition;

        const float height = 560;
        // Stored so that an AnimIconDrop during the hop can change the landing height; the finish
        // callback compares to.y against it.
        myDesignatedYPos = to.y;
        float maxHeight = Mathf.Max(from.y, to.y) + height;
        float yy = Mathf.Min(0 * maxHeight + 700, 725);
        var revisedHighestPos = new Vector2((from.x + to.x) / 2, yy);

        // Both control points sit at the peak, giving a symmetric arc from from to to.
        var bezier = new BezierCurve(from, revisedHighestPos, revisedHighestPos, to);

        const float cycleInSeconds = 4.0f; 
        var squeezeFrom = new Vector2(0.85f, 1.15f);
        var squeezeTo = new Vector2(0.93f, 1f);

        RegisterAnim(AnimType.Moving, duration, r => {
            trans.localPosition = bezier.GetPointAtTime(r);
            // cycleInSeconds / 2 = 2, so the squeeze runs two full cosine cycles over the hop: r =
            // 0 gives t = 0, r = 0.25 gives t = 1, r = 0.5 gives t = 0.
            var t = (1 - (Mathf.Cos((cycleInSeconds / 2) * r * 2 * Mathf.PI) / 2 + 0.5f));
            trans.localScale = Vector2.Lerp(squeezeFrom, squeezeTo, t);
        }, null, () => {
            trans.localPosition = to;
            trans.localScale = Vector2.one;
            // If the landing height changed mid-hop, a drop to the new height follows;
            // forceRegister is needed because this Moving record is still in aniList when its
            // finish callback runs.
            if (to.y != myDesignatedYPos) {
                AnimIconDrop(new Vector2(to.x, myDesignatedYPos), ContestPlayerIconManager.PLAYER_ICON_DROP_DURATION, 0, true);
                callback.CallIfNotNull(accountId);
            }
            else {
                Vector2 targetBounceScale = new Vector2(1.2f, 0.8f);
                Vector2 sourceBouncePos = trans.localPosition;
                Vector2 targetBouncePos = new Vector2(sourceBouncePos.x, sourceBouncePos.y - 30);

                RegisterAnim(AnimType.Bounce, 0.8f, r => {
                    // Reversing r makes the swing amplitude r·|sin(2πr)| shrink toward zero as the
                    // bounce ends.
                    r = 1 - r;
                    var t = Mathf.Abs(r * Mathf.Sin(2 * Mathf.PI * r));
                    trans.localScale = Vector2.Lerp(Vector2.one, targetBounceScale, t);
                    trans.localPosition = Vector2.Lerp(sourceBouncePos, targetBouncePos, t);                    
                }, null, () => {
                    trans.localScale = Vector2.one;
                    trans.localPosition = new Vector2(to.x, myDesignatedYPos);
                });
                callback.CallIfNotNull(accountId);
            }            
        });
        return true;
    }

    private GameObject previousEmoticon;
    public void AnimEmotion(string name) {        
        Transform found = _emoticons.transform.Find(name);
        if (found == null)
            return;
        GameObject go = found.gameObject;
        
        // Only one emoticon instance is kept; the earlier copy is destroyed.
        if (previousEmoticon != null)
            Destroy(previousEmoticon);

        GameObject obj = GameObject.Instantiate(go) as GameObject;
        Util.SetParentNoPreservingLocalTransform(obj.transform, _emoticons.transform);
        
        obj.gameObject.SetActive(true);
        // The copy is centered horizontally and keeps the template's height.
        obj.transform.localPosition = new Vector2(0, go.transform.localPosition.y);
        previousEmoticon = obj;

        PlayEmotionSound(name);
    }

    private void PlayEmotionSound(string name) {
        // Names not listed play no sound.
        switch(name) {
            case "smile":
                SoundManager.PlayOneShot("ContestEmoticon_Thumb");
                break;
            case "angry":
                SoundManager.PlayOneShot("ContestEmoticon_Bad");
                break;
            case "gloomy":
                SoundManager.PlayOneShot("ContestEmoticon_Sad");
                break;
            case "cry":
                SoundManager.PlayOneShot("ContestEmoticon_Sad");
                break;
            case "love":
                SoundManager.PlayOneShot("ContestEmoticon_Heart");
                break;
            case "good":
                SoundManager.PlayOneShot("ContestEmoticon_Thumb");
                break;
            case "kiss":
                SoundManager.PlayOneShot("ContestEmoticon_Kiss");
                break;
            case "fanfare":
                SoundManager.PlayOneShot("ContestEmoticon_Thumb");
                break;
            default:
                break;
        }
    }

    private string currentMsg;

    public void SetChatMsg(string msg) {
        // The message is shown on the current side at full opacity, then fades over 0.6 s after a
        // 2 s wait and hides; registering Chat stops the earlier fade so it cannot hide this new
        // message.
        GameObject bubble = talkPanels[currentPosition];
        bubble.SetActive(true);
        canvasGroups[currentPosition].alpha = 1;
        // The text is mapped through the predefined chat table, then character processing, then
        // word filtering.
        msg = ST.GetContestPredefinedChat(msg);

        msg = MessengerCharacterValidator.GetProcessedText(msg);
        msg = Def.ngWordDefinition.CleanNgWordInChat(msg);

        baloons[currentPosition].text = msg;
        currentMsg = msg;

        RegisterAnim(AnimType.Chat, 0.6f, r => {
            // currentPosition is read on each frame, so the fade follows the icon if the side
            // changes mid-fade.
            canvasGroups[currentPosition].alpha = 1 - r;
        }, null, () => {
            talkPanels[currentPosition].SetActive(false); 
        }, 2);
    }

    /// <summary>
    /// While a chat fade is active, this copies the message and current alpha to the new side's
    /// panel and hides the other side; it also mirrors the emoticons by flipping the sign of their
    /// x scale.
    /// </summary>
    public void OnChangeLRPosition(int position) {
        currentPosition = position;
        if (HasAnimType(AnimType.Chat)) {
            var panel = talkPanels[currentPosition];
            panel.SetActive(true);
            baloons[currentPosition].text = currentMsg;
            canvasGroups[currentPosition].alpha = canvasGroups[1-currentPosition].alpha;
            talkPanels[(1-currentPosition)].SetActive(false);
        }

        float posScale = currentPosition == 0 ? 1 : -1;
        _emoticons.transform.localScale = new Vector2(posScale, _emoticons.transform.localScale.y);        
    }

    private void RegisterIdleAnim() {
        const float idleCycleTime = 0.7f;
        var trans = gameObject.transform;
        var squeezeFrom = new Vector2(0.98f, 1.05f);
        var squeezeTo = new Vector2(1.01f, 1f);
        RegisterAnim(AnimType.Idle, idleCycleTime, r => {
            var t = (1f - (Mathf.Cos((2 * Mathf.PI * r)) / 2 + 0.5f));
            trans.localScale = Vector2.Lerp(squeezeFrom, squeezeTo, t);
        });
    }

    public void SetRankText(int rank) {
        _rankText.gameObject.SetActive(true);
        _rankText.text = string.Format(ST.Get("formatContestRankText"), rank);
    }

    public void AnimIconDrop(Vector2 to, float duration, float wait = 0, bool forceRegister = false) {
        myDesignatedYPos = to.y;
        // The target height is stored even when the drop is skipped, so a running drop, which
        // reads myDesignatedYPos every frame, lands at the new height.
        if (!forceRegister &&( HasAnimType(AnimType.Drop) || HasAnimType(AnimType.Moving)) ) {            
            return;
        }

        var trans = gameObject.transform;
        var from = (Vector2)trans.localPosition;
        RegisterAnim(AnimType.Drop, duration, r => {
            var nowResult = Vector2.Lerp(from, new Vector2(to.x, myDesignatedYPos), r);
            trans.localPosition = (Vector3)nowResult;
        }, Util.EaseOutBounce, () => {
            trans.localPosition = new Vector2(to.x, myDesignatedYPos);
        }, wait);
    }

    public void OnClickIcon() {
        // Clicks on the local player's own icon and on AI icons do nothing.
        if (accountId == GameData.Account.id) {
            return;
        }

        if (isAI) {
            return;
        }


        GameData.GetFriendById(accountId, (friend) => {
            UI.Appear<FriendStatusDialog>(d => d.Init(friend));
        });
    }

    public void OnClickFriendAdd() {
        onClickFriendAddBtn.CallIfNotNull(accountId);
    }

    /// <summary>
    /// Releases the profile image loader; called before the icon is destroyed after Disappear.
    /// </summary>
    public void Dispose() {
        _snsProfileImage.Dispose();
    }
}
