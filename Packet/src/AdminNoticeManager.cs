/*
 * Drives two admin notices on the UI: a banner that scrolls one scheduled notice sideways, and an
 * instant message that fades in, stays, then fades out. SetNotices sorts the list and starts Init,
 * which picks the notice whose window holds the synced time, fills the banner and arms the scroll.
 * LateUpdate moves the text each frame, fades the banner out when the run ends and starts Init
 * again after the showing term. Init and LateUpdate share state, needToScroll, nextDtm and
 * next1SecDtm, which decide which of them acts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdminNoticeManager : MonoBehaviour
{
    [SerializeField] private GameObject _instant;
    [SerializeField] private Text _instantMsg;

    [SerializeField] private GameObject _rolling;
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _slidingText;

    /// <summary>
    /// Pixels the banner text moves left per LateUpdate call, so scroll speed follows the frame
    /// rate.
    /// </summary>
    [SerializeField] private float _deltaForFrame = 4;

    private List<CNotice> notices;
    private bool needToScroll;
    private float needScrollWidth;

    private float posDelta;

    private State state;

    /// <summary>
    /// Time after which LateUpdate may start Init again; it starts far in the future, so nothing
    /// restarts on its own until a scroll has finished.
    /// </summary>
    private DateTime nextDtm = DateTime.UtcNow.AddYears(100);
    /// <summary>
    /// After LateUpdate starts Init it sets this five seconds ahead, so restarts from LateUpdate
    /// come at most once per five seconds.
    /// </summary>
    private DateTime next1SecDtm = DateTime.UtcNow;

    private float showUpTime = 0.7f;
    private float instantNoticeDurationSecs = 10;

    private CanvasGroup _instantCG;
    private CanvasGroup _rollingCG;
    
    private static AdminNoticeManager instance;

    enum State 
    {
        BeforeAnim,
        Anim,
    }


    private void Awake() {
        // Instance is set only here, so it is null until this component has woken.
        instance = this;
        _instant.SetActive(false);
        _rolling.SetActive(false);
        _slidingText.horizontalOverflow = HorizontalWrapMode.Overflow;
        _instantCG = _instant.GetComponent<CanvasGroup>();
        _rollingCG = _rolling.GetComponent<CanvasGroup>();
    }

    public static AdminNoticeManager Instance { 
        get { return instance; }
    }

    public void SetNotices(List<CNotice> notices) {
        this.notices = notices;

        // The sort uses CNotice.CompareTo, so the newest regDate comes first and wins when notice
        // windows overlap.
        if (!this.notices.IsNullOrEmpty()) {
            this.notices.Sort();
        }

        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        state = State.BeforeAnim;

        needToScroll = false;
        _rolling.SetActive(false);
        posDelta = 0;

        var notice = GetAppliedNotice();
		
        // With no notice in its window the banner stays hidden and nextDtm is left as it was.
        if (notice != null) {
            var applied = (CNotice) notice;
            // The text is put back at x = 590 before each run so every scroll starts from the same
            // place.
            _slidingText.transform.localPosition = new Vector2(590, _slidingText.transform.localPosition.y);
            _rolling.SetActive(true);
            _rollingCG.alpha = 0;
            Util.RollUp(this, showUpTime, 0, 1, (v) => _rollingCG.alpha = v);
            _titleText.text = applied.title;
            // Newlines become spaces so the content stays on one line for the horizontal scroll.
            _slidingText.text = applied.content.Replace("\n", " ");
            _slidingText.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
            
            yield return new WaitForSeconds(0.5f);
            
            // Width is read after the wait; until then needToScroll is false and state is
            // BeforeAnim, so LateUpdate does not move the text.
            float textWidth = _slidingText.GetComponent<RectTransform>().sizeDelta.x;
            // Example: text 800 wide gives 1080 + 800 + 100 = 1980, and LateUpdate ends the run
            // once posDelta passes 1980 + 700 = 2680, after 671 steps of 4.
            needScrollWidth = 1080 + textWidth + 100;
            needToScroll = true;
            
            nextDtm = Util.SyncUtcNow.AddSeconds(9999); //state가 Anim으로 바뀌면서 판단하므로 일단 무한대로 늘리자
            state = State.Anim;
        }
    }

    private CNotice? GetAppliedNotice() {
        if (notices.IsNullOrEmpty()) {
            return null;
        }

        var utcNowDtm = Util.SyncUtcNow;
        CNotice? appliedNotice = null;

        for (int i = 0; i < notices.Count; i++) {
            var notice = notices[i];

            // Start is inclusive and end exclusive.
            if (notice.startDate <= utcNowDtm && utcNowDtm < notice.endDate) {
                appliedNotice = notice;
                break;
            }
        }

        return appliedNotice;
    }

    void LateUpdate() {
        if (needToScroll && state == State.Anim) {
            _slidingText.transform.localPosition -= new Vector3(_deltaForFrame, 0);
            posDelta += _deltaForFrame;
			
            if (posDelta > needScrollWidth + 700) {
                posDelta = 0;
                nextDtm = Util.SyncUtcNow.AddSeconds(Def.generalDefinition.noticeShowingTermSecs);
                state = State.BeforeAnim;
                needToScroll = false;
                Util.RollUp(this, showUpTime, 1, 0, (v) => _rollingCG.alpha = v, null, null, () => _rolling.SetActive(false));
            }
        }
        else {
            var dtm = Util.SyncUtcNow;
            // Both times must have passed; Init runs as a coroutine, so its half-second wait does
            // not hold up this frame.
            if (state == State.BeforeAnim && next1SecDtm < dtm && nextDtm < dtm) {
                StartCoroutine(Init());
                next1SecDtm = dtm.AddSeconds(5);
                return;
            }
        }
    }

    public void SetInstantNotice(string msg) {
        StartCoroutine(_SetInstantNotice(msg));
    }

    private IEnumerator _SetInstantNotice(string msg) {
        _instantMsg.text = msg;
        _instantCG.alpha = 0;
        _instant.SetActive(true);
        yield return Util.RollUp(this, showUpTime, 0, 1, (v) => _instantCG.alpha = v);

        // The cast truncates the duration to whole seconds, here 10.
        yield return new WaitForSeconds((int)instantNoticeDurationSecs);
        
        yield return Util.RollUp(this, showUpTime, 1, 0, (v) => _instantCG.alpha = v);
        _instant.SetActive(false);
    }

    int idex;

    /// <summary>
    /// Context-menu check in the editor: posts a notice active from five seconds ago to five
    /// seconds ahead, with idex making each content string distinct.
    /// </summary>
    [ContextMenu("test")]
    public void test() {
        var notice = new CNotice {
            content = "this is content message! lorem ipsu!!!! + " + idex++,
            regDate = DateTime.UtcNow,
            startDate = DateTime.UtcNow.AddSeconds(-5),
            endDate = DateTime.UtcNow.AddSeconds(5),
            title = "this is awesome title!",
            type = NoticeType.Rolling
        };


        Instance.SetNotices(new List<CNotice> {
            notice
        });

       
    }

    [ContextMenu("test2")]
    public void test2() {
        Instance.SetInstantNotice("this is test message!!!");
    }
}
