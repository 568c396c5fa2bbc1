/*
 * Drives an eight-player knockout bracket on screen. Awake collects slot placeholders and line
 * segments under the Area-Tournament child, AddPlayer spawns one pooled icon per member, and Init
 * resets the bracket and loads the sounds. Rounds 1–4 pair the first-floor slots 0–7, rounds 5–6
 * pair slots 8–11, and round 7 is the final at slots 12–13. ShowRoundStart and ShowRoundResult are
 * coroutines that dim the board, flag the two icons and move the winner one floor up along its
 * winning line. ConstructState instead jumps straight to a saved bracket without animation, and
 * Dispose returns the icons to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ContestTournamentDialog : MonoBehaviour
{
    [SerializeField] private CanvasGroup _groupRound;
    [SerializeField] private Text _textRound;
    [SerializeField] private RectTransform _roundObjTrans;
    [SerializeField] private Image _roller;
    [SerializeField] private int _moveIdx;
    [SerializeField] private CanvasGroup _groupRoundDimmer;
    [SerializeField] private GameObject _roundDimmerObj;
    private AudioSource _audioSource;
    /// <summary>
    /// Animation durations in seconds; the two jump durations set the pauses in ShowRoundResult and
    /// ShowRoundStart rather than the icon animations themselves.
    /// </summary>
    private float appearTime = 0.24f;
    private float rollerUpTime = 0.3f;
    private float roundAnimShowupTime = 0.5f;
    private float roundAnimShowDimmerTime = 0.5f;
    private float winnerJumpDuration = 0.9f;
    private float loserJumpDuration = 0.9f;
    /// <summary>
    /// Slots in child order: indices 0–7 are the first floor, 8–11 the second, 12–13 the third and
    /// 14 the top, matching placeHoldersIdxByFloor.
    /// </summary>
    private List<RectTransform> placeholders = new List<RectTransform>();
    /// <summary>
    /// Fourteen segment lists, one per slot 0–13, each holding the segments drawn when the icon in
    /// that slot advances.
    /// </summary>
    private List<List<GameObject>> winningLines = new List<List<GameObject>>();
    /// <summary>
    /// Icons keyed by the member's ownerId; AddPlayer ignores a second member with the same id.
    /// </summary>
    private Dictionary<string, ContestPlayerTournamentIconContext> iconMap = new Dictionary<string, ContestPlayerTournamentIconContext>();
    private List<ContestPlayerTournamentIconContext> list = new List<ContestPlayerTournamentIconContext>();
    private List<CContestGameRoom.Member> players = new List<CContestGameRoom.Member>();
    private List<GameObject> tmpList = new List<GameObject>();
    /// <summary>
    /// Per-floor winners, filled only by the random round flow in _PlayRoundTest.
    /// </summary>
    private List<CContestGameRoom.Member> secondFloor = new List<CContestGameRoom.Member>();
    private List<CContestGameRoom.Member> thirdFloor = new List<CContestGameRoom.Member>();
    /// <summary>
    /// First placeholder index for each floor, so a floor-local position maps to a slot index by
    /// adding this offset.
    /// </summary>
    private static Dictionary<int, int> placeHoldersIdxByFloor = new Dictionary<int, int>() {
        {0, 0},
        {1, 8},
        {2, 12},
        {3, 14}
    };
    private AudioClip startJumpClip;
    private AudioClip winJumpClip;
    private AudioClip loseBipClip;
    private AudioClip winProgressClip;
    private GameObject areaTournament;
    private float rollerFullHeight;
    private float initIconWidth;
    private int roundNum;
    private int startJumpCnt = 0;
    void Awake() {
        // Remembered so that Init can restore the roller to full height after RollerUp has shrunk
        // it to zero.
        rollerFullHeight = _roller.rectTransform.sizeDelta.y;
        areaTournament = transform.Find("Area-Tournament").gameObject;
        for (int i = 0; i < areaTournament.transform.childCount; ++i) {
            Transform child = areaTournament.transform.GetChild(i);
            if (child.name.StartsWith("placeholder")) {
                placeholders.Add(child.gameObject.GetComponent<RectTransform>());
            }
            else if (child.name.StartsWith("dummy")) {
                // Only the scaler child is kept, because setting its scale is what shows or hides
                // a line segment.
                tmpList.Add(child.Find("scaler").gameObject);
            }
        }
        // Starting icon width is the first slot's width after its local scale, for example 100 ×
        // 0.8 = 80.
        initIconWidth = placeholders[0].sizeDelta.x * placeholders[0].localScale.x;
        var storeIdx = 5;
        for (int i = 0; i < 7; ++i) {
            List <GameObject> leftList = new List<GameObject>();
            List<GameObject> rightList = new List<GameObject>();
            leftList.Add(tmpList[i * storeIdx]);
            leftList.Add(tmpList[i * storeIdx + 2]);
            leftList.Add(tmpList[i * storeIdx + 4]);
            rightList.Add(tmpList[i * storeIdx + 1]);
            rightList.Add(tmpList[i * storeIdx + 3]);
            rightList.Add(tmpList[i * storeIdx + 4]);
            winningLines.Add(leftList);
            winningLines.Add(rightList);
        }
        // The dummy list is only scaffolding for building the lines and is emptied once they are
        // grouped.
        tmpList.Clear();
        _audioSource = GetComponent<AudioSource>();
        _roundDimmerObj.SetActive(false);
    }

    /// <summary>
    /// Returns every icon to the pool and empties the icon collections, so AddPlayer must be called
    /// again before the bracket can be reused.
    /// </summary>
    public void Dispose() {
        foreach (KeyValuePair<string, ContestPlayerTournamentIconContext> pair in iconMap) {
            pair.Value.Dispose();
            ObjectPool.Unspawn(pair.Value.gameObject);
        }
        iconMap.Clear();
        list.Clear();
        players.Clear();
        StopAllAnimations();
    }

    /// <summary>
    /// Resets the visuals for a fresh bracket: the roller is shown at full height, the round title
    /// is hidden, every line is collapsed and every slot shows its empty state. It also loads the
    /// four clips and applies the effect-sound mute and volume settings.
    /// </summary>
    public void Init() {
        _roller.gameObject.SetActive(true);
        _roller.rectTransform.sizeDelta = new Vector2(_roller.rectTransform.sizeDelta.x, rollerFullHeight);
        _groupRound.alpha = 0;
        InitWinningLines();
        InitPlaceholders();
        startJumpClip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TalkBalloonForTutorial");
        // Loads the same resource as startJumpClip, so both jumps sound the same.
        winJumpClip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TalkBalloonForTutorial");
        loseBipClip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TournamentLoseBip");
        winProgressClip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TournamentWinProgress");
        _audioSource.mute = GameData.GameSettings.EFSMute;
        _audioSource.volume = GameData.GameSettings.EFSVolume;
    }

    private void InitWinningLines() {
        for (int i = 0; i < winningLines.Count; ++i) {
            for (int j = 0; j < winningLines[i].Count; ++j) {
                // A y scale of 0 collapses a segment until TurnOnWinningLine or the win animation
                // restores it.
                winningLines[i][j].transform.localScale = (Vector2)new Vector2(1, 0);
            }
        }
    }

    private void InitPlaceholders() {
        for (int i = 0; i < placeholders.Count; ++i) {
            ShowWinState(i, false);
        }
    }

    /// <summary>
    /// Shrinks the roller's height from full to 0 over rollerUpTime and then hides it. The returned
    /// request completes only when that finishes, so callers can yield on it.
    /// </summary>
    public Yieldable RollerUp() {
        _roller.gameObject.SetActive(true);
        AsyncRequest<bool> ar = new AsyncRequest<bool>();
        Util.RollUp(this, rollerUpTime, 0f, 1f, delegate(float v) {
            float height = rollerFullHeight * (1f - v);
            _roller.rectTransform.sizeDelta = new Vector2(_roller.rectTransform.sizeDelta.x, height);
        }, null, null, delegate {
            _roller.rectTransform.sizeDelta = new Vector2(_roller.rectTransform.sizeDelta.x, 0);
            _roller.gameObject.SetActive(false);
            ar.Set(true, true);
        }, null, false);
        return ar;
    }

    /// <summary>
    /// Captures a 150×150 head shot of the main menu's first avatar over a fixed blue background.
    /// The request resolves with the JPG bytes encoded as Base64 once the capture coroutine calls
    /// back.
    /// </summary>
    private AsyncRequest<string> MakeIcon() {
        AsyncRequest<string> ar = new AsyncRequest<string>();
        var mainMenu = UI.GetPanelContextIfExists<MainMenuPanel>();
        var avatar = mainMenu._avatarContext.GetAvatar(0);
        Color color = new Color(0.125f, 0.302f, 0.541f);
        StartCoroutine(new AvatarIconMaker().DoCapture(avatar, 150, 150, HumanBodyBones.Head, 0.035f, 0.3f, delegate(Texture2D tex) {
            var b64 = System.Convert.ToBase64String(tex.EncodeToJPG());
            ar.Set(true, b64);
        }, color, true, true, true));
        return ar;
    }

    public void AddPlayer(CContestGameRoom.Member player) {
        if (iconMap.ContainsKey(player.ownerId)) return;
        // The icon is parented under the bracket area so its local position lines up with the
        // placeholders.
        var icon = ObjectPool.SpawnFromResourceTo<ContestPlayerTournamentIconContext>("Prefab/UIComponent/ContestPlayerTournamentIcon", areaTournament.transform);
        icon.Init(this, player, list.Count, initIconWidth);
        icon.transform.localEulerAngles = Vector3.zero;
        // The slot is chosen by how many icons already exist, so players fill slots 0, 1, 2 and
        // onward in call order. A ninth player has no first-floor slot.
        var childIndex = iconMap.Count;
        icon.transform.localPosition = placeholders[childIndex].transform.localPosition;
        iconMap[player.ownerId] = icon;
        list.Add(icon);
        players.Add(player);
    }

    private ContestPlayerTournamentIconContext GetContextById(string playerAccountId) {
        return iconMap[playerAccountId];
    }
    /// <summary>
    /// Rank given to a round's loser: rounds 1–4 are the quarter-finals (rank 5), rounds 5–6 the
    /// semi-finals (rank 3) and round 7 the final (rank 2).
    /// </summary>
    private int GetLoserRank(int roundNum) {
        if (roundNum <= 4) return 5;
        else if (roundNum <= 6) return 3;
        return 2; // round == 7
    }
    /// <summary>
    /// Same ranking as GetLoserRank but taken from where the icon stopped: slots 0–7 give 5, 8–11
    /// give 3, 12–13 give 2 and anything higher gives 1.
    /// </summary>
    private int GetLoserRankByPos(int pos) {
        if (pos < 8) return 5;
        else if (pos >= 8 && pos < 12) return 3;
        else if (pos >= 12 && pos < 14) return 2;
        return 1;
    }
    /// <summary>
    /// Marks the loser grey with its rank, flags both icons and dims the board. It then waits for
    /// the winner's move if requested, crowns the winner in round 7 or later, and pauses
    /// winnerJumpDuration before clearing the flags and the dimmer.
    /// </summary>
    public IEnumerator ShowRoundResult(int roundNum, CContestGameRoom.Member winner, CContestGameRoom.Member loser, bool winnerMoveAnim = true) {
        var winnerCtx = GetContextById(winner.ownerId);
        var loserCtx = GetContextById(loser.ownerId);

        loserCtx.SetIconGrayscale(true);
        loserCtx.SetRank(GetLoserRank(roundNum));
        winnerCtx.SetIsWin(true);
        loserCtx.SetIsLose(true);
        ShowRoundDimmer(roundNum);

        // wait animation
        if (winnerMoveAnim) yield return InnerPlayerWinMove(winnerCtx);
        // Only the final decides the champion, so rank 1 and the crown are given after the winner
        // has reached the top slot.
        if (roundNum >= 7) {
            winnerCtx.SetRank(1);
            winnerCtx.ShowCrown();
        }
        yield return new WaitForSeconds(winnerJumpDuration);

        winnerCtx.SetIsWin(false);
        loserCtx.SetIsLose(false);
        HideRoundDimmer(roundNum);
    }

    public IEnumerator ShowRoundStart(int roundNum, CContestGameRoom.Member p1, CContestGameRoom.Member p2) {
        yield return null;
        var gangStr = GetGangText(roundNum);
        string titleStr = null;
        if (roundNum <= 6)
            titleStr = string.Format(ST.Get("contestTournamentTitleFormat"), gangStr, ((roundNum - 1) % 4) + 1);
        else titleStr = gangStr;
        _textRound.text = titleStr;
        // The title is moved to a different height for each stage so it sits near that stage's
        // matches.
        if (roundNum <= 4) _roundObjTrans.position = new Vector3(0, -100, 0);
        else if (roundNum <= 6) _roundObjTrans.position = new Vector3(0, 320, 0);
        else _roundObjTrans.position = new Vector3(0, -180, 0);
        yield return new WaitForSeconds(0.3f);

        // The fade-in is not awaited, so it runs while the dimmer and the versus flags start.
        Util.RollUp(this, roundAnimShowupTime, 0, 1f, delegate (float a) {
            _groupRound.alpha = a;
        },null, null, null, null, false);

        ShowRoundDimmer(roundNum);

        // vs animation yield
        var ctx1 = GetContextById(p1.ownerId);
        var ctx2 = GetContextById(p2.ownerId);
        ctx1.SetIsVersus(true);
        ctx2.SetIsVersus(true);

        // Holds the versus state for twice loserJumpDuration, which is 1.8 seconds with the
        // default values.
        yield return new WaitForSeconds(loserJumpDuration * 2);
        ctx1.SetIsVersus(false);
        ctx2.SetIsVersus(false);
        HideRoundDimmer(roundNum);

        // Only the fade-out is awaited, so the coroutine ends when the title is fully hidden.
        yield return Util.RollUp(this, roundAnimShowupTime, 1, 0f, delegate (float a) {
            _groupRound.alpha = a;
        }, null, null, null, null, false);
    }

    private string GetGangText(int roundNum) {
        // Quarter-finals read as the 8 stage, semi-finals as the 4 stage, and round 7 and later
        // use the final-round text.
        if (roundNum <= 4) return string.Format(ST.Get("contestTournamentGangFormat"), 8);
        else if (roundNum <= 6) return string.Format(ST.Get("contestTournamentGangFormat"), 4);
        else return ST.Get("contestTournamentFinalRound");
    }

    /// <summary>
    /// Moves an icon to the slot above it. Pairs of floor positions share one parent slot. For
    /// example, floor 0 index 5 is slot 5, its destination is floor 1 index 5 / 2 = 2, which is
    /// slot 8 + 2 = 10, and the animation uses winningLines[5].
    /// </summary>
    private Yieldable InnerPlayerWinMove(ContestPlayerTournamentIconContext ctx) {
        var placeholderFloor = ctx.GetCurrentFloor();
        var placeholderIndex = ctx.GetCurrentPosIndex();

        var destFloor = placeholderFloor + 1;
        var destIndex = placeholderIndex / 2;

        var currentPlaceHolderIdx = placeHoldersIdxByFloor[placeholderFloor] + placeholderIndex;
        var destPlaceHolderIdx = placeHoldersIdxByFloor[destFloor] + destIndex;
        // The slot being left switches to its win look before the icon animates away.
        ShowWinState(currentPlaceHolderIdx, true);

        return ctx.AnimWinningMove(placeholders[destPlaceHolderIdx], winningLines[currentPlaceHolderIdx]);
    }

	public void StopAllAnimations() {
		StopAllCoroutines();
        foreach (KeyValuePair<string, ContestPlayerTournamentIconContext> pair in iconMap)
        {
			pair.Value.StopAllAnimations();
		}
    }

    /// <summary>
    /// Scales the dialog up from zero to one and then waits a further 0.2 seconds. When
    /// forceRemoveCover is true the roller is hidden at once instead of rolled up.
    /// </summary>
    public IEnumerator Appear(bool forceRemoveCover) {
        Vector2 startScale = Vector2.zero;
        Vector2 endScale = Vector2.one;
        _groupRound.alpha = 0;

        gameObject.SetActive(true);
        if (forceRemoveCover) _roller.gameObject.SetActive(false);

        yield return AppearAnim(startScale, endScale);

        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// Flags are cleared only after the shrink finishes, so the icons keep their state while they
    /// are still visible.
    /// </summary>
    public IEnumerator Disappear() {
        Vector2 startScale = Vector2.one;
        Vector2 endScale = Vector2.zero;

        yield return AppearAnim(startScale, endScale);

        foreach(var pair in iconMap) {
            var ctx = pair.Value;
            ctx.SetIsWin(false);
            ctx.SetIsVersus(false);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the start scale at once, so there is no one-frame flash at the old size. The request
    /// completes when the scale tween ends.
    /// </summary>
    private Yieldable AppearAnim(Vector2 startScale, Vector2 endScale) {
        AsyncRequest<bool> ar = new AsyncRequest<bool>();
        transform.localScale = startScale;
        Util.RollUp(this, appearTime, startScale, endScale, delegate (Vector3 v) {
            transform.localScale = v;
        }, null, null, delegate {
            ar.Set(true, true);
        }, null, false);
        return ar;
    }

    public void PlayRoundTest() {
        StartCoroutine(_PlayRoundTest());
    }

    /// <summary>
    /// Each call resolves the current round with a random winner and then shows the next round's
    /// start. Rounds 1–4 use players pairs (0,1) through (6,7), rounds 5–6 use the pairs in
    /// secondFloor, and round 7 uses thirdFloor. The first call, with roundNum at 0, only shows
    /// round 1's start.
    /// </summary>
    private IEnumerator _PlayRoundTest() {
        if (roundNum > 0) {
            CContestGameRoom.Member winner, loser;
            if (roundNum <= 4) {
                var rndWin = Random.Range(0, 2);
                winner = players[(roundNum - 1 ) * 2 + rndWin];
                loser = players[(roundNum - 1) * 2 + (1 - rndWin)];
                secondFloor.Add(winner);
            }
            else if (roundNum <= 6) {
                int rnd = Random.Range(0, 2);
                winner = secondFloor[(roundNum - 5) * 2 + rnd];
                loser = secondFloor[(roundNum - 5) * 2 + (1 - rnd)];
                thirdFloor.Add(winner);
            }
            else {
                int rnd = Random.Range(0, 2);
                winner = thirdFloor[rnd];
                loser = thirdFloor[1 - rnd];
            }
            yield return ShowRoundResult(roundNum, winner, loser);
        }
        ++roundNum;
        {
            CContestGameRoom.Member left, right;
            if (roundNum <= 4) {
                left = players[(roundNum - 1 ) * 2];
                right = players[(roundNum - 1) * 2 + 1];
            }
            else if (roundNum <= 6) {
                left = secondFloor[(roundNum - 5) * 2];
                right = secondFloor[(roundNum - 5) * 2 + 1];
            }
            else {
                left = thirdFloor[0];
                right = thirdFloor[1];
            }

            yield return ShowRoundStart(roundNum, left, right);
        }
    }

    /// <summary>
    /// Builds a sample final state from the first eight players. With lastEndRound at 7, the
    /// champion sits at 14, the runner-up at 13, the semi-final losers at 9 and 11, and the rest on
    /// the first floor.
    /// </summary>
    public void TestConstruct() {
        int lastEndRound = 7;
        Dictionary<int, string> posPlayerIdMap = new Dictionary<int, string> {
            {14, players[0].ownerId}, {13, players[5].ownerId}, {9, players[3].ownerId}, {1, players[1].ownerId},
            {2, players[2].ownerId}, {11, players[6].ownerId}, {4, players[4].ownerId}, {7, players[7].ownerId}
        };
        TournamentStatePrototype statePrototype = new TournamentStatePrototype();
        statePrototype.lastEndRound = lastEndRound;
        statePrototype.positionPlayerIdMap = posPlayerIdMap;
        ConstructState(statePrototype);
    }

    public void PlayStartJump() {
        // When the counter is 1, this call resets it and plays nothing.
        if (startJumpCnt == 1) {
            startJumpCnt = 0;
            return;
        }
        PlayAudio(startJumpClip);
    }

    public void PlayWinJump() {
        PlayAudio(winJumpClip);
    }

    public void PlayWinProgress() {
        PlayAudio(winProgressClip);
    }

    /// <summary>
    /// The lose sound goes through SoundManager. The other clips share _audioSource, so starting
    /// one of them replaces any clip it is still playing.
    /// </summary>
    public void PlayLoseBip() {
        SoundManager.PlayOneShot(loseBipClip);
    }

    private void PlayAudio(AudioClip clip) {
        _audioSource.clip = clip;
        _audioSource.Play();
    }

    /// <summary>
    /// Each slot has an empty child and a win child, and exactly one of them is active.
    /// </summary>
    private void ShowWinState(int idx, bool isWinState) {
        var rt = placeholders[idx];
        rt.transform.Find("empty").gameObject.SetActive(!isWinState);
        rt.transform.Find("win").gameObject.SetActive(isWinState);
    }

    /// <summary>
    /// Places every icon at the slot given in positionPlayerIdMap with no animation. Slots at or
    /// below the last finished round's limit are greyed and ranked, and the lines and win marks
    /// along each advancing player's path are turned on.
    /// </summary>
    public void ConstructState(TournamentStatePrototype stateProto) {
        // Capped at 6 so the limit never reaches the final's slots 12–13. For example, 6 gives 6 ×
        // 2 − 1 = 11, so every slot from 0 to 11 is treated as a loser's resting place.
        var lastEndRound = Mathf.Min(6, stateProto.lastEndRound);
        var limitPosIdx = lastEndRound * 2 - 1;
        foreach(var pair in stateProto.positionPlayerIdMap) {
            int globalIndex = pair.Key; // position index
            string playerId = pair.Value;
            // The top slot is drawn at whichever third-floor slot is free: 12 unless another
            // player already holds 12, otherwise 13.
            if (globalIndex == 14) {
                globalIndex = stateProto.positionPlayerIdMap.ContainsKey(12) ? 13 : 12;
            }
            RectTransform rt = placeholders[globalIndex];
            ContestPlayerTournamentIconContext playerCtx = iconMap[playerId];
            playerCtx.SetWidth(rt.sizeDelta.x * rt.transform.localScale.x);
            playerCtx.SetPosition(rt.transform.localPosition);
            playerCtx.InitChangedByAnimation();
            playerCtx.SetGlobalPosIdx(globalIndex);
            if (globalIndex <= limitPosIdx) {
                playerCtx.SetRank(GetLoserRankByPos(globalIndex));
                playerCtx.SetIconGrayscale(true);
            }
            // For a slot g on floor 1 or higher, 2g − 16 is the left slot of the pair below it.
            // For example, slot 9 gives 2, so the pair is 2 and 3. If slot 2 holds a player, that
            // player stopped there and the line from slot 3 is lit; otherwise slot 2's line is
            // lit.
            if (globalIndex >= 8) {
                int leftMedeIndex = globalIndex - (16 - globalIndex);
                int winPlaceholderIdx = stateProto.positionPlayerIdMap.ContainsKey(leftMedeIndex) ? leftMedeIndex + 1 : leftMedeIndex;
                TurnOnWinningLine(winPlaceholderIdx);
                ShowWinState(winPlaceholderIdx, true);

                // A third-floor slot repeats the step once more from the second-floor slot just
                // found. For example, 13 gives 10 or 11, and 11 then gives 6 or 7. The extra step
                // lights only the line and leaves the slot's win mark unchanged.
                if (globalIndex >= 12) {
                    leftMedeIndex = winPlaceholderIdx - (16 - winPlaceholderIdx);
                    winPlaceholderIdx = stateProto.positionPlayerIdMap.ContainsKey(leftMedeIndex) ? leftMedeIndex + 1 : leftMedeIndex;
                    TurnOnWinningLine(winPlaceholderIdx);
                }
            }
        }
    }

    /// <summary>
    /// Shows only the dimmer child for this round, so round 3 activates child 2, and fades the
    /// group in over roundAnimShowDimmerTime.
    /// </summary>
    public void ShowRoundDimmer(int roundIdx) {
        _roundDimmerObj.SetActive(true);
        for(int i = 0; i < _roundDimmerObj.transform.childCount; ++i) {
            _roundDimmerObj.transform.GetChild(i).gameObject.SetActive(i == roundIdx - 1);
        }
        Util.RollUp(this, roundAnimShowDimmerTime, 0f, 1f, delegate(float a) {
            _groupRoundDimmer.alpha = a;
        }, null, null, null, null, false);
    }
    
    /// <summary>
    /// Starts the fade-out but keeps the matching child active and the dimmer object enabled, so
    /// the same round's overlay stays in place at alpha 0.
    /// </summary>
    public void HideRoundDimmer(int roundIdx) {
        Util.RollUp(this, roundAnimShowDimmerTime, 1f, 0f, delegate(float a) {
            _groupRoundDimmer.alpha = a;
        }, null, null, null, null, false);
        for(int i = 0; i < _roundDimmerObj.transform.childCount; ++i) {
            _roundDimmerObj.transform.GetChild(i).gameObject.SetActive(i == roundIdx - 1);
        }
    }

    /// <summary>
    /// A full scale of 1 undoes InitWinningLines' collapse for every segment of that slot's line,
    /// including the segment it shares with its sibling.
    /// </summary>
    private void TurnOnWinningLine(int winningPlaceholderIdx) {
        var lineList = winningLines[winningPlaceholderIdx];
        for (int i = 0; i < lineList.Count; ++i) {
            var line = lineList[i].transform;
            line.localScale = Vector2.one;
        }
    }
}
