/*
 * Drives the audition lobby: it shows the current audition's background, title, rank, the summed
 * score of the player's two characters and a countdown to the audition's end, then per gender the
 * remaining plays, score and best-costume avatar. InitLazyLoad asks the server for play counts and
 * waits on a WaitFrameYieldable until the response has filled the labels and the
 * playCnt_w/playCnt_m fields, then draws best-costume avatars, which OnLazyLoadDone places and
 * animates. The start and reset handlers read those two counters. Starting may first switch to the
 * character of the chosen gender and rebuild the game avatar before AuditionMyBagPanel opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Packet;

public class AuditionMainPanel : PanelContext {
    [SerializeField] private AvatarContext _avatarContext;
    [SerializeField] private Text _textConcept;
    [SerializeField] private Text _textRank;
    [SerializeField] private Text _textScore;
    [SerializeField] private RemainTimeCounter _remainTime;
    [SerializeField] private Transform _wObj;
    [SerializeField] private Transform _mObj;
    [SerializeField] private Vector3 _avatarPos_w;
    [SerializeField] private Vector3 _avatarPos_m;
    [SerializeField] private Text _auditionMoney;
    [SerializeField] private GameObject _joinInfo_W;
    [SerializeField] private GameObject _joinInfo_M;
    [SerializeField] private HelperAlarmContext _alram;

    /// <summary>
    /// Plays already used in the current audition per gender, checked against
    /// Def.auditionDefinition.playCnt by the start and reset handlers; set from the play-count
    /// response and zeroed after a reset, otherwise kept as they were.
    /// </summary>
    private int playCnt_w = 0;
    private int playCnt_m = 0;

    protected override void Awake() {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);
    }

    public override void InitBackground() {
        // _bgName is assigned before base.InitBackground runs; afterwards the "bg" child, if
        // present, is sized to 1920x1920 and the "blur" child, if present, is hidden.
        _bgName = Def.auditionDefinition.GetCurrentAuditionInfo().bg;

        base.InitBackground();
        if(_bg.transform.Find("bg") != null) {
            _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1920f);
        }

        if(_bg.transform.Find("blur") != null) {
            _bg.transform.Find("blur").gameObject.SetActive(false);
        }
    }

    protected override IEnumerator InitLazyLoad(bool appearing) {
        // Avatars are cleared first because this coroutine runs again when the countdown ends;
        // without this the redraw would add second copies of the best-costume avatars.
        _avatarContext.RemoveAvatarAll();
        _textConcept.text = ST.GetContestTitle(Def.auditionDefinition.GetCurrentAuditionInfo(Gender.w).tc[0]);

        string characterId_w = string.Empty;
        string characterId_m = string.Empty;
        string characterName_w = string.Empty;
        string characterName_m = string.Empty;
        List<string> characterIds = new List<string>();

        // Every character id goes into the play-count request; per gender the last matching
        // character wins, and any gender other than w lands in the m slot. An id left empty marks
        // that gender as having no character.
        for(int a = 0; a < GameData.MyCharacters.Count; a++) {
            characterIds.Add(GameData.MyCharacters[a].id);
            if(GameData.MyCharacters[a].gender == Gender.w) {
                characterId_w = GameData.MyCharacters[a].id;
                characterName_w = GameData.MyCharacters[a].name;
            } else {
                characterId_m = GameData.MyCharacters[a].id;
                characterName_m = GameData.MyCharacters[a].name;
            }
        }

        // refresh my auditionInfo
        _textRank.text = GameData.Account.auditionInfo.GetMyAuditionRankString();
        // The score shown is the sum of both characters' scores, e.g. 1200 + 800 = 2000, put
        // through the digit-grouping format with the score unit appended.
        _textScore.text = string.Format(ST.Get("format_digitGrouping"), (GameData.Account.auditionInfo.GetMyAuditionScore(characterId_w) + GameData.Account.auditionInfo.GetMyAuditionScore(characterId_m))) + ST.Get("unit_score");

        // The first callback rewrites the label with the remaining span on each update; the
        // second, on expiry, fetches the record list and then rebuilds the background, reruns this
        // lazy load as not appearing and refreshes money and alarm count.
        _remainTime.Init(Def.auditionDefinition.GetCurrentAuditionEndTime(),
            (span, t) => { // 갱신 중
                t.text = string.Format(ST.Get("remainTimeStringFormat2"), ST.GetFormattedRemainTime(span));
            },
            (t) => { // 종료
                new AuditionRecordListGet().Send((d) => {
                    InitBackground();
                    StartCoroutine(InitLazyLoadStart(false));
                    RefreshList();
                }, null);
            }, true);

        // The request answers later, so the coroutine waits at the yield below until SetDone at
        // the end of the callback; the join-info and avatar steps run only after the labels and
        // counters are set.
        WaitFrameYieldable yieldable = new WaitFrameYieldable();
        new AuditionPlayCntGet(characterIds, Def.auditionDefinition.GetCurrentAuditionId(Gender.w), Def.auditionDefinition.GetCurrentAuditionId(Gender.m)).Send((d) => {
            _wObj.Find("t-name").GetComponent<Text>().text = characterName_w;
            _mObj.Find("t-name").GetComponent<Text>().text = characterName_m;

            if(!characterId_w.IsNullOrEmpty() && d.playCntMap.ContainsKey(characterId_w)) {
                playCnt_w = d.playCntMap[characterId_w];
                // Remaining plays are total minus used, e.g. playCnt 5 with 2 used shows "3/5";
                // with no character or no entry in the map the label shows "5/5" and the score 0.
                _wObj.Find("t-remainCnt").GetComponent<Text>().text = string.Format("{0}/{1}", Def.auditionDefinition.playCnt - playCnt_w, Def.auditionDefinition.playCnt);
                _wObj.Find("t-score").GetComponent<Text>().text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.auditionInfo.GetMyAuditionScore(characterId_w)) + ST.Get("unit_score");
            } else {
                _wObj.Find("t-remainCnt").GetComponent<Text>().text = string.Format("{0}/{0}", Def.auditionDefinition.playCnt);
                _wObj.Find("t-score").GetComponent<Text>().text = "0" + ST.Get("unit_score");
            }

            if(!characterId_m.IsNullOrEmpty() && d.playCntMap.ContainsKey(characterId_m)) {
                playCnt_m = d.playCntMap[characterId_m];
                _mObj.Find("t-remainCnt").GetComponent<Text>().text = string.Format("{0}/{1}", Def.auditionDefinition.playCnt - playCnt_m, Def.auditionDefinition.playCnt);
                _mObj.Find("t-score").GetComponent<Text>().text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.auditionInfo.GetMyAuditionScore(characterId_m)) + ST.Get("unit_score");
            } else {
                _mObj.Find("t-remainCnt").GetComponent<Text>().text = string.Format("{0}/{0}", Def.auditionDefinition.playCnt);
                _mObj.Find("t-score").GetComponent<Text>().text = "0" + ST.Get("unit_score");
            }

            yieldable.SetDone();
        });

        yield return yieldable;

        // The join hint is shown by default and hidden only when the character has a non-empty
        // best-costume list, in which case that avatar is drawn instead; the w avatar is added
        // before the m one.
        _joinInfo_W.SetActive(true);
        if(!characterId_w.IsNullOrEmpty()) {
            List<string> bcList = GameData.Account.auditionInfo.GetMyAuditionBestCostumeList(characterId_w);
            if(!bcList.IsNullOrEmpty()) {
                _joinInfo_W.SetActive(false);
                yield return DrawBestCostumeAvatar(bcList, Gender.w);
            }
        }

        _joinInfo_M.SetActive(true);
        if(!characterId_m.IsNullOrEmpty()) {
            List<string> bcList = GameData.Account.auditionInfo.GetMyAuditionBestCostumeList(characterId_m);
            if(!bcList.IsNullOrEmpty()) {
                _joinInfo_M.SetActive(false);
                yield return DrawBestCostumeAvatar(bcList, Gender.m);
            }
        }
    }

    /// <summary>
    /// Builds one standing avatar from best-costume ids. Items come from GameData.Items when the
    /// gender matches the current character, else from GameData.OtherGenderItems; ids missing from
    /// that inventory are skipped, so fewer pieces may be worn.
    /// </summary>
    private IEnumerator DrawBestCostumeAvatar(List<string> bcList, Gender gender) {
        List<CostumeInfo> costumes = new List<CostumeInfo>();
        CItemInventory inventory = gender == GameData.Character.gender ? GameData.Items : GameData.OtherGenderItems;
        for(int a = 0; a < bcList.Count; a++) {
            if(inventory.GetItemByItemId(bcList[a], false) != null) {
                CostumeInfo info = inventory.GetItemByItemId(bcList[a], false).GetCostumeInfo();
                costumes.Add(info);
            }
        }

        AvatarDataHolder avatarDataHolder = AvatarDataHolder.Make(new CCharacterCostumeHolder() { gender = gender, costumes = costumes }, "stand", false);
        yield return _avatarContext.AddAvatar(avatarDataHolder);
    }

    protected override IEnumerator OnLazyLoadDone() {
        // Each avatar is placed at _avatarPos_w or _avatarPos_m by gender and gets, as its idle,
        // the first clip of a randomly picked stand animation asset named with ".fbx" appended.
        for(int a = 0; a < _avatarContext.GetCount(); a++) {
            LayeredAvatar info = _avatarContext.GetAvatar(a);
            info.transform.localPosition = info.gender == Gender.w ? _avatarPos_w : _avatarPos_m;

            string randomStandAnim = Def.animDefinition.GetRandomStandAnimName(info.gender);
            var ac = ABManager.LoadAsset<AnimationClipHolder>(randomStandAnim + ".fbx");
            info.EmotionAnimationController.SetIdle(ac.animationClips[0]);
        }

        yield return 0;
    }

    /// <summary>
    /// gender is the Gender name as a string, compared with Gender.w.ToString() and
    /// Gender.m.ToString(). Once used plays reach the limit, e.g. 5 of 5, the message box's confirm
    /// goes to OnClickAuditionCntReset for the same gender.
    /// </summary>
    public void OnClickStartAudition(string gender) {
        bool overCount = false;
        if(gender == Gender.w.ToString() && playCnt_w >= Def.auditionDefinition.playCnt) {
            overCount = true;
        } else if(gender == Gender.m.ToString() && playCnt_m >= Def.auditionDefinition.playCnt) {
            overCount = true;
        }

        if(overCount) {
            UI.ShowMessageBoxST("NotEnoughAuditionRemainClearCount", () => { OnClickAuditionCntReset(gender); }, true);
        } else {
            // When the current character has the other gender, the first character of the
            // requested gender is used; with none a message is shown. Input stays blocked from the
            // switch request until the new game avatar is built, then StartAudition runs.
            if(GameData.Character.gender.ToString() != gender) {
                CCharacter chr = null;
                for(int a = 0; a < GameData.MyCharacters.Count; a++) {
                    if(GameData.MyCharacters[a].gender.ToString() == gender) {
                        chr = GameData.MyCharacters[a];
                        break;
                    }
                }
                if(chr == null) {
                    UI.ShowMessageBoxST("NoGenderCharacter");
                } else {
                    UI.ShowMessageBoxST("CharacterChangeConfirm", () => { //캐릭 변경 체크
                        UI.BlockInput();
                        new CharacterSelect(chr).Send((_) => { //같은 성별의 캐릭터로 변경
                            Util.RunIfAsyncRequestDone(this, MonoSingleton<AvatarManager>.instance.MakeGameAvatar(), (b) => { //아바타 새로 만들어주고
                                UI.UnblockInput();
                                StartAudition(); //윈도우 생성
                            });
                        });
                    }, true);
                }
            } else {
                StartAudition();
            }
        }
    }

    public void OnClickAuditionCntReset(string gender) {
        // Reset is refused while plays remain, e.g. 3 of 5 used. Otherwise, on confirm, the first
        // character of that gender and that gender's audition id are sent; on success the label
        // shows "N/N" and the counter drops to 0, so the next start passes.
        int playCnt = gender == Gender.w.ToString() ? playCnt_w : playCnt_m;
        if(playCnt < Def.auditionDefinition.playCnt) {
            UI.ShowMessageBoxST("CannotAutoClearCnt");
            return;
        }

        UI.Appear<AuditionClearCountResetDialog>((p) => {
            p.Init(Def.auditionDefinition.cost["reset"], () => {
                string characterId = string.Empty;
                for(int a = 0; a < GameData.MyCharacters.Count; a++) {
                    if(GameData.MyCharacters[a].gender.ToString() == gender) {
                        characterId = GameData.MyCharacters[a].id;
                        break;
                    }
                }

                string adId = Def.auditionDefinition.GetCurrentAuditionId((Gender)Enum.Parse(typeof(Gender), gender));

                new AuditionPlayCntReset(characterId, adId).Send((d) => {
                    Transform go = gender == Gender.w.ToString() ? _wObj : _mObj;
                    go.Find("t-remainCnt").GetComponent<Text>().text = string.Format("{0}/{0}", Def.auditionDefinition.playCnt);
                    if(gender == Gender.w.ToString()) {
                        playCnt_w = 0;
                    } else {
                        playCnt_m = 0;
                    }
                });
            });
        }, null, null, true);
    }

    public void OnClickRefreshRank() {
        UI.BlockInput();
        string adId = Def.auditionDefinition.GetCurrentAuditionId();
        new AuditionRankRefresh(adId).Send((d) => {
            UI.UnblockInput();
            _textRank.text = GameData.Account.auditionInfo.GetMyAuditionRankString();
        });
    }

    public void OnClickInfo() {
        UI.Appear<AuditionInformDialog>(null, null, null, true);
    }

    public void OnClickHistory() {
        UI.Appear<AuditionHistoryPanel>(null, null, null, true);
    }

    private void StartAudition() {
        var adId = Def.auditionDefinition.GetCurrentAuditionId();
        // The game avatar's costume is stripped, face and skin color kept, so dressing in
        // AuditionMyBagPanel starts from that state.
        AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();
        UI.Appear<AuditionMyBagPanel>((p) => {
            p.Init(adId);
        }, null, null, true);
    }

    /// <summary>
    /// Money and alarm count are refreshed on appearing and again when uncovered, e.g. after
    /// returning from the play and reward panels.
    /// </summary>
    protected override void OnAppearStart() {
        base.OnAppearStart();
        RefreshList();
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen) {
        base.OnUncoverStart(fromOpaqueFullScreen);
        RefreshList();
    }

    private void RefreshList() {
        _auditionMoney.text = ST.GetDigitGroupingNumber(GameData.Account.adMoney);
        _alram.UpdateCnt();
    }
}
