/*
 * Runs the pictorial quiz as an endless chain of rounds. Each round fetches a question from the
 * server, loads the two pictures it names, shows them left and right, waits for the player to pick
 * one, animates the pick and the result, then starts the next round. A pick costs a ticket, and
 * with none left the ticket purchase dialog opens instead. Init(eventId) must be called before the
 * panel appears, because the lazy load reads eventInfo. Points gained in a round appear as icons
 * flying from the result mark to the point counter, which counts up by one per icon from
 * prevPtCnt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuizEventPictorialPanel : PanelContext
{
    CEventInfo.EventQuizTypeInfo eventInfo;
    List<PictorialUrlInfo> pictorialUrlInfos = null;

    /// <summary>
    /// selected is the signal StartAppraisal waits on. leftSelect is the side the player picked,
    /// and leftWin is the side given to the round's first picture.
    /// </summary>
    bool selected;
    bool leftSelect = false;
    bool leftWin = false;

    /// <summary>
    /// The point count already shown on screen. It rises by one as each flying icon lands, so it
    /// trails eventInfo.cnt until the icons arrive.
    /// </summary>
    int prevPtCnt;

    [SerializeField] Text _ticketCntText;
    [SerializeField] Text _PtCntText;
    [SerializeField] Text _questionText;
    [SerializeField] RawImage _ptIcon;

    CanvasGroup _resultObjGroup;

    [Header("Pictorial")]
    [SerializeField] RawImage _pictorial1;
    [SerializeField] Text _pictorial1Lev;
    [SerializeField] Text _pictorial1Name;
    [SerializeField] RawImage _pictorial2;
    [SerializeField] Text _pictorial2Lev;
    [SerializeField] Text _pictorial2Name;
    [SerializeField] ContestTasteCatchChoiceAnswerObj _choiceAnswerObj;
    [SerializeField] GameObject _zoomObj;
    [SerializeField] RawImage _zoomTex;

    [Header("Profile")]
    [SerializeField] List<SnsProfileImageLoader> _profiles;

    [Header("Dictionary")]
    [SerializeField] CanvasGroup _areaUI;
    [SerializeField] Text _pictorialConcept;

    [Header("Round")]
    [SerializeField] GameObject _resultObj;
    [SerializeField] GameObject _successObj;
    [SerializeField] GameObject _failObj;
    [SerializeField] GameObject _moverObj;
    List<Pictorial> pictorialInfos = new List<Pictorial>();

    protected override void Awake()
    {
        base.Awake();

        // Drag choices from the answer control are routed to OnChoiceAnswer.
        _choiceAnswerObj.OnChoiceHandler = OnChoiceAnswer;
        _resultObjGroup = _resultObj.GetComponent<CanvasGroup>();
    }

    public QuizEventPictorialPanel()
    {
        // Set in the constructor, which runs before Awake, so the base class sees the status bar
        // as hidden from the start.
        _showStatusBar = false;
    }

    public override bool IsLogicalSubPanel() { return true; }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        // Profile slots stay hidden until a round's pictures are set.
        InitAvatarIcon();
    }

    protected override void OnAppearFinish()
    {
        base.OnAppearFinish();
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        UnsetAvatarIcon();
    }

    public void Init(string eventId)
    {
        eventInfo = GameData.EventInfo.GetCurrentQuizEventInfo(eventId);
    }

    #region Event input

    public void OnClickTicketPurchase()
    {
        ShowTicketPurchaseDlg(false);
    }

    #endregion

    private void InitAvatarIcon()
    {
        foreach (var ele in _profiles)
        {
            ele.gameObject.SetActive(false);
        }
    }

    private void SetAvatarIcon(string aUrl1, string aUrl2, int ranking1, int ranking2, string frameId1, string frameId2)
    {
        _profiles[0].gameObject.SetActive(true);
        _profiles[0].InitWithTexture(null, true, ranking1, frameId1);
        
        _profiles[1].gameObject.SetActive(true);
        _profiles[1].InitWithTexture(null, true, ranking2, frameId2);

        if (string.IsNullOrEmpty(aUrl1) == false)
        {
            Util.RunIfAsyncRequestDone(this, Util.DownloadTexture(aUrl1), (tex) =>
            {
                _profiles[0].InitWithTexture(tex, true, ranking1, frameId1);
            });
        }

        if (string.IsNullOrEmpty(aUrl2) == false)
        {
            Util.RunIfAsyncRequestDone(this, Util.DownloadTexture(aUrl2), (tex) =>
            {
                _profiles[1].InitWithTexture(tex, true, ranking2, frameId2);
            });
        }
    }

    private void UnsetAvatarIcon()
    {
        foreach (var ele in _profiles)
        {
            ele.Dispose();
        }
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        if (appearing == true)
        {
            _ticketCntText.text = eventInfo.GetTicket().ToString();
            _PtCntText.text = eventInfo.cnt + ST.Get("unit_ea");
            // The counter icon and the template for the flying icons share the event's point
            // texture.
            _ptIcon.texture = _moverObj.GetComponent<RawImage>().texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, Def.eventDefinition.quizRewards[eventInfo.eventId].ptIcon);

            _moverObj.SetActive(false);

            _resultObj.SetActive(false);

            // Starting point for the fly-in count. StartRound is yielded, so the lazy load ends
            // only after the first question and its pictures have loaded.
            prevPtCnt = eventInfo.cnt;
            yield return StartRound();
        }

        yield return 0;
    }

    /// <summary>
    /// Resets both picture slots, hides the answer control and the zoom view, and fills the
    /// question text and background from the round's data. The area UI is made fully transparent
    /// here so that ShowStartAnimation can fade it in.
    /// </summary>
    public void Init(PictorialEventQuizData quizData)
    {
        pictorialUrlInfos = quizData.pInfos;
        InitPictorial();

        _pictorial1.texture = null;
        _pictorial1Lev.text = string.Empty;
        _pictorial1Name.text = string.Empty;

        _pictorial2.texture = null;
        _pictorial2Lev.text = string.Empty;
        _pictorial2Name.text = string.Empty;

        _choiceAnswerObj.Hide();

        _zoomObj.SetActive(false);

        CPictorialDefinition.TopicPrototype topic = Def.pictorialDefinition.topics[quizData.topic];

        _pictorialConcept.text = ST.GetPictorialST(topic.desc);

        _areaUI.alpha = 0f;

        _areaUI.gameObject.SetActive(true);

        // The question shows the month and day of the quiz date in server-local time.
        DateTime date = Util.GetServerLocalDateTime(quizData.dt);

        _questionText.text = string.Format(ST.Get("quizEventQuestionFormat"), date.Month, date.Day, ST.Get("pictorial"));
        _bgName = topic.bg;
        InitBackground();
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1920f);
    }

    /// <summary>
    /// After the base background is built, sizes the bg child to 1920 by 1920 and hides any blur
    /// child; either child may be absent.
    /// </summary>
    public override void InitBackground()
    {
        base.InitBackground();
        if (_bg == null)
        {
            return;
        }
        if (_bg.transform.Find("bg") != null)
        {
            (_bg.transform.Find("bg").GetComponent<RectTransform>()).sizeDelta = new Vector2(1920f, 1920f);
        }
        if (_bg.transform.Find("blur") != null)
        {
            _bg.transform.Find("blur").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The server callback stores quizData and completes yieldarble, so the coroutine resumes only
    /// after the reply.
    /// </summary>
    IEnumerator StartRound()
    {
        WaitFrameYieldable yieldarble = new WaitFrameYieldable();
        float StartTm = Time.realtimeSinceStartup;
        PictorialEventQuizData quizData = null;
        new Packet.QuizEventPictorialDataGet().Send(
           (d) =>
           {
               quizData = d.quizData;
               yieldarble.SetDone();
           });

        yield return yieldarble;

        // Each round takes at least one second from its request. A reply after 0.3 seconds adds a
        // wait of 0.7 seconds.
        if (Time.realtimeSinceStartup < StartTm + 1)
        {
            yield return new WaitForSeconds(StartTm + 1f - Time.realtimeSinceStartup);
        }

        Init(quizData);
        _resultObj.SetActive(false);

        // Coin flip for the side. When leftWin is false the two entries are swapped, so the first
        // entry moves to the right.
        leftWin = UnityEngine.Random.Range(0, 2) == 0 ? true : false;

        if (leftWin == false)
        {
            PictorialUrlInfo temp;
            temp = pictorialUrlInfos[0];
            pictorialUrlInfos[0] = pictorialUrlInfos[1];
            pictorialUrlInfos[1] = temp;
        }
        AsyncRequest<bool> ar = new AsyncRequest<bool>();
        // Pictures load asynchronously, and ar completes once they are stored. pictorialInfos[0]
        // then fills the left slot and pictorialInfos[1] the right.
        Singleton<PictorialManager>.instance.GetPictorials(this, pictorialUrlInfos, (pictorials) =>
        {
            pictorialInfos.Clear();
            pictorialInfos.AddRange(pictorials);
            ar.Set(true);
        });

        yield return ar;

        // The animation is started, not yielded, so StartRound returns here. Each round starts the
        // next the same way, which makes an endless chain while the panel's coroutines run.
        StartCoroutine(ShowStartAnimation());
    }

    IEnumerator ShowStartAnimation()
    {
        _areaUI.gameObject.SetActive(true);

        // alpha is set to 1 - v over a range from 1 to 0, so the area fades in over a quarter
        // second.
        yield return Util.RollUp(this, 0.25f, 1f, 0f, (v) =>
        {
            _areaUI.alpha = 1f - v;
        });

        StartCoroutine(StartAppraisal());
    }

    IEnumerator StartAppraisal()
    {
        _pictorial1.texture = pictorialInfos[0].texture;
        _pictorial1Name.text = pictorialInfos[0].accountName;
        _pictorial1Lev.text = string.Empty;

        _pictorial2.texture = pictorialInfos[1].texture;
        _pictorial2Name.text = pictorialInfos[1].accountName;
        _pictorial2Lev.text = string.Empty;
        // Checks the friend list. A friend matching either picture's account puts the friend's
        // name in that side's level label and, when the friend has a picture URL, replaces that
        // profile's texture. The loop stops once both sides are found.
        PhoneInterface.snsProvider.GetPlayedKakaoFriends((kakaoFriends) =>
        {
            int k = 0;
            for (int i = 0; i < kakaoFriends.Count; ++i)
            {
                if (kakaoFriends[i].id == pictorialInfos[0].accountId)
                {
                    _pictorial1Lev.text = kakaoFriends[i].kakaoName;
                    if (kakaoFriends[i].kpicSts != KakaoPicStatus.NONE && !string.IsNullOrEmpty(kakaoFriends[i].kUrl))
                    {
                        Util.RunIfAsyncRequestDone(this, Util.DownloadTexture(kakaoFriends[i].kUrl), (tex) =>
                        {
                            _profiles[0].InitWithTexture(tex, true, pictorialInfos[0].ranking, pictorialInfos[0].frameId);
                        });
                    }
                    ++k;
                }
                else if(kakaoFriends[i].id == pictorialInfos[1].accountId)
                {
                    _pictorial2Lev.text = kakaoFriends[i].kakaoName;
                    if (kakaoFriends[i].kpicSts != KakaoPicStatus.NONE && !string.IsNullOrEmpty(kakaoFriends[i].kUrl))
                    {
                        Util.RunIfAsyncRequestDone(this, Util.DownloadTexture(kakaoFriends[i].kUrl), (tex) =>
                        {
                            _profiles[1].InitWithTexture(tex, true, pictorialInfos[1].ranking, pictorialInfos[1].frameId);
                        });
                    }
                    ++k;
                }
                if (k >= 2)
                {
                    break;
                }
            }
        });

        // Profiles first show with no texture and are updated as each avatar URL finishes
        // downloading.
        SetAvatarIcon(pictorialInfos[0].aUrl, pictorialInfos[1].aUrl, pictorialInfos[0].ranking, pictorialInfos[1].ranking, pictorialInfos[0].frameId, pictorialInfos[1].frameId);

        _choiceAnswerObj.Hide();
        _choiceAnswerObj.Reset(0.0f, true);

        // Cleared before the wait; OnChoiceAnswer sets it only when the server answers the pick.
        selected = false;
        yield return Util.WaitForSignal(() => selected);

        Transform winObj;
        Transform loseObj;

        // The picked side is animated as the winner, whether or not it was right.
        if (leftSelect == true)
        {
            winObj = _pictorial1.transform.parent;
            loseObj = _pictorial2.transform.parent;
        }
        else
        {
            winObj = _pictorial2.transform.parent;
            loseObj = _pictorial1.transform.parent;
        }

        // Draws the picked frame on top of the other while it grows.
        winObj.SetAsLastSibling();
        var loseObjCanvasGroup = loseObj.GetComponent<CanvasGroup>();

        // Over a quarter second the pick grows from scale 1 to 1.05 and slides 40 units inward
        // (left -266 to -226, right 266 to 226). The other picture shrinks to 0.9 and fades to 0.6
        // alpha.
        yield return Util.RollUp(this, 0.25f, 0f, 1f, (v) =>
        {
            winObj.localScale = (1f + 0.05f * v) * Vector3.one;
            winObj.localPosition = new Vector3((leftSelect ? -1 : 1) * (266f - 40f * v), 0f, 0f);

            loseObj.localScale = (1f - 0.1f * v) * Vector3.one;
            loseObjCanvasGroup.alpha = 1f - 0.4f * v;
        }, null, Util.EasedInOutValue);

        winObj.Find("back/SelectedFrame").gameObject.SetActive(true);
        // The answer is right when the picked side equals leftWin.
        _successObj.SetActive(leftSelect == leftWin);
        _failObj.SetActive(!(leftSelect == leftWin));
        _resultObj.SetActive(true);
        yield return Util.RollUp(this, 0.5f, 0f, 1f, (v) =>
        {
            _resultObjGroup.alpha = v;
        });

        // Difference between eventInfo.cnt now and the count already shown. For example, 13
        // against 10 launches three icons.
        int getPtCnt = eventInfo.cnt - prevPtCnt;

        StartCoroutine(MovePtIcons(getPtCnt));

        // The next round starts at once. The result stays on screen until the new round's data
        // arrives and _resultObj is hidden.
        StartCoroutine(StartRound());
    }

    private IEnumerator MovePtIcons(int getPtCnt)
    {
        // Icons launch 0.1 seconds apart, each a pooled copy of the template.
        for (int i = 0; i < getPtCnt; ++i)
        {
            GameObject mover = ObjectPool.SpawnChild(_moverObj.transform.parent.gameObject, _moverObj);
            movePtIcon(mover);
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void movePtIcon(GameObject mover)
    {
        mover.SetActive(true);
        // Each icon flies for 1.2 seconds from the result mark to the counter with an exponential
        // ease-in. On landing it returns to the pool and the counter goes up by one, so 10 with
        // three icons shows 11, 12, 13.
        Util.RollUp(this, 1.2f, _successObj.transform.position, _ptIcon.transform.position, (v) => mover.transform.position = v, null, Util.ExpoEaseIn, 
            () =>
            {
                ObjectPool.Unspawn(mover, false);
                _PtCntText.text = (++prevPtCnt).ToString() + ST.Get("unit_ea");
            });
    }

    /// <summary>
    /// Puts both picture frames back at x = -266 and 266, scale 1 and full alpha, with the
    /// selection frame hidden, which undoes the previous round's animation.
    /// </summary>
    private void InitPictorial()
    {
        _pictorial1.transform.parent.localPosition = new Vector3(-266f, 0f, 0f);
        _pictorial2.transform.parent.localPosition = new Vector3(266f, 0f, 0f);
        _pictorial1.transform.parent.localScale = Vector3.one;
        _pictorial2.transform.parent.localScale = Vector3.one;
        _pictorial1.transform.parent.GetComponent<CanvasGroup>().alpha = 1f;
        _pictorial2.transform.parent.GetComponent<CanvasGroup>().alpha = 1f;
        _pictorial1.transform.parent.Find("back/SelectedFrame").gameObject.SetActive(false);
        _pictorial2.transform.parent.Find("back/SelectedFrame").gameObject.SetActive(false);

    }

    private void OnChoiceAnswer(bool isLeft)
    {
        // A pick needs a ticket. Drag is disabled before the request is sent, and the flag sent is
        // whether the picked side matches leftWin.
        if (eventInfo.GetTicket() > 0)
        {
            _choiceAnswerObj.SetDragAvailable(false);

            new Packet.QuizEventSelect(eventInfo.eventId, isLeft == leftWin).Send((d) =>
            {
                selected = true;
                leftSelect = isLeft;
                _ticketCntText.text = eventInfo.GetTicket().ToString();
            });

            // The sound plays at once from the local comparison, without waiting for the reply.
            if (isLeft == leftWin)
            {
                SoundManager.PlayOneShot("TasteCatchRightAnswer");
            }
            else
            {
                SoundManager.PlayOneShot("TasteCatchWrongAnswer");
            }
        }
        else
        {
            // With no tickets the purchase dialog opens with its flag set to true;
            // OnClickTicketPurchase passes false.
            ShowTicketPurchaseDlg(true);
        }
    }

    /// <summary>
    /// When the dialog closes, the ticket label is refreshed and the answer control is reset.
    /// </summary>
    private void ShowTicketPurchaseDlg(bool byEnoughMsg)
    {
        UI.Appear<QuizEventTicketPurchaseDialog>(
            (p) =>
            {
                p.Init(eventInfo.eventId, Def.eventDefinition.quizRewards[eventInfo.eventId], byEnoughMsg, this);
            },
            (p) =>
            {
                _ticketCntText.text = eventInfo.GetTicket().ToString();
                _choiceAnswerObj.Reset(0.0f, true);
            },
            null,
            true);
    }

    /// <summary>
    /// The zoom view shows the texture currently in the tapped slot, and HideZoomObj closes it.
    /// </summary>
    public void OnClickPictorialTexture(bool isLeft)
    {
        _zoomObj.SetActive(true);
        _zoomTex.texture = isLeft ? _pictorial1.texture : _pictorial2.texture;
    }

    public void HideZoomObj()
    {
        _zoomObj.SetActive(false);

    }
}
