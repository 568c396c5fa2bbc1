/*
 * Runs the client side of a contest final: a waiting room, batched avatar loading, paired walk-ins
 * with a left/right vote each round, tournament result dialogs, the winner ceremony and the reward
 * and share screen. Server events reach the panel through static ContestGameData callbacks. These
 * are registered after lazy load and cleared on pause and teardown. Most stage steps end by
 * calling contestProcessor.OnGameRoomLoadDone, which hands control back to the processor. Update
 * and LateUpdate read the flags isStartWaiting, isSync, isRoomEnd, avatarWalking and
 * avatarStopping, which the coroutines set. The maps keyed by account id and the two-slot
 * contestAvatarInfo list link server ids to avatars, icons and names.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DateTime = System.DateTime;
using UnityEngine.UI;

/// <summary>
/// Acts as the view for the IContestProcessor created in Awake; the processor receives this panel
/// and is called back at each stage boundary, on votes, chats and leaving.
/// </summary>
public class ContestFinalElectionPanel : PanelContext, IAvatarVisibleControllable
{
    /// <summary>
    /// Avatars on stage per match; it bounds the contestAvatarInfo slots (0 left, 1 right) and
    /// matches the two entries of avatarFinalPosList.
    /// </summary>
    private const int NUM_IN_STAGE = 2;
    /// <summary>
    /// Count of Gender values walked as (Gender)0 and (Gender)1 when stage directing is filled per
    /// gender.
    /// </summary>
    private const int CONTEST_GENDER_NUM = 2;
    /// <summary>
    /// Update does its work at most once per this many seconds, by way of nextTick.
    /// </summary>
    private const int INTERVAL_SECS = 1;
    /// <summary>
    /// Added as milliseconds to the sync clock in WaitSometimeForSync before the room state is
    /// requested again.
    /// </summary>
    private const float TIME_MS_FOR_SYNC_INTERVAL = 0.4f;

    /// <summary>
    /// Every registered member by owner account id; server ids become names, avatars and tournament
    /// entries through this map, so an id missing here throws in those lookups.
    /// </summary>
    private Dictionary<string, CContestGameRoom.Member> accountIdPlayersMap = new Dictionary<string, CContestGameRoom.Member>();
    /// <summary>
    /// Account ids whose icon was added; chat, emotion, vote and leave events from ids not marked
    /// true are ignored, and a join for a marked id is skipped.
    /// </summary>
    private Dictionary<string, bool> accountIdInitCompMap = new Dictionary<string, bool>();
    /// <summary>
    /// NPC votes for the coming round, received in OnNextRound and replayed as delayed icon moves
    /// in OnStartDecisionMaking.
    /// </summary>
    private Dictionary<string, int> npcChoiceMap = new Dictionary<string, int>();
    /// <summary>
    /// The two on-stage slots of the current match: index 0 is the left player, index 1 the right;
    /// GetAvatarIndex and most avatar lookups read this list.
    /// </summary>
    private List<ContestAvatarInfo> contestAvatarInfo = new List<ContestAvatarInfo>(NUM_IN_STAGE);
    /// <summary>
    /// One ContestAvatarInfo per account, created once and reused, so an account keeps the same
    /// avatar index across rounds.
    /// </summary>
    private Dictionary<string, ContestAvatarInfo> contestAvatarInfoMap = new Dictionary<string, ContestAvatarInfo>();
    /// <summary>
    /// Directing per gender, filled in OnAppearStart from the first stat of the current stage; it
    /// supplies the background, walk speeds and camera speed.
    /// </summary>
    private Dictionary<Gender, SingleModeDirectingPrototype> stageDirectingByGender = new Dictionary<Gender, SingleModeDirectingPrototype>();
    /// <summary>
    /// Idle clip holder per gender, loaded in LoadAnims and used as the base clip whenever an
    /// emotion controller is initialized.
    /// </summary>
    private Dictionary<Gender, AnimationClipHolder> idle = new Dictionary<Gender, AnimationClipHolder>();
    /// <summary>
    /// Named clip sets per gender, rebuilt in Init and handed to each avatar's
    /// EmotionAnimationController.
    /// </summary>
    private Dictionary<Gender, Dictionary<string, EmotionAnimationClipInfo>> animInfoMapByGender = new Dictionary<Gender, Dictionary<string, EmotionAnimationClipInfo>>();

    [SerializeField]
    public AvatarContext _avatarContext;
    [SerializeField]
    private GameObject _areaContestConcept;
    [SerializeField]
    private Text _contestConceptText;
    [SerializeField]
    private GameObject _loadingRect;
    [SerializeField]
    private Slider _loadingSlider;
    [SerializeField]
    private Text _textWaitingOtherUser;
    [SerializeField]
    private ContestStartWaitingContext _areaStartWaitingRect;
    [SerializeField]
    private GameObject _syncWaitingDeemer;
    [SerializeField]
    private Text _roomStartRemainingTime;
    [SerializeField]
    private Text _syncRemainTime;
    [SerializeField]
    private GameObject _syncRemainSpinner;

    // decision making
    [SerializeField]
    private ContestTasteCatchChoiceAnswerObj _choiceAnswerObj;
    [SerializeField]
    private UGUIShowTween _leftChoiceResultTextArea;
    [SerializeField]
    private UGUIShowTween _rightChoiceResultTextArea;
    [SerializeField]
    private Text _leftChoiceText;
    [SerializeField]
    private Text _rightChoiceText;
    [SerializeField]
    private Text _labelRemainSecs;
    // decision making

    // Final Result
    [SerializeField]
    private ListItemSource _rewardList;
    [SerializeField]
    private UGUIShowTween _contestResultPopup;
    [SerializeField]
    private Text _textNoRewards;
    [SerializeField]
    private Text _myMaxRankText;
    [SerializeField]
    private Text _myMaxRankNameText;
    // Final Result

    [SerializeField]
    private Camera _backCamera;
    [SerializeField]
    private MultiCameraBackground _multicamAnim;
    [SerializeField]
    private GameObject _areaUserNameDouble;
    [SerializeField]
    private GameObject _areaUserNameSingle;
    [SerializeField]
    private Text _charName1;
    [SerializeField]
    private Text _charName2;
    [SerializeField]
    private Text _rank1PlayerName;
    [SerializeField]
    private GameObject _playersObj;
    [SerializeField]
    public ContestPlayerIconManager _playerIconManager;
    [SerializeField]
    private GameObject _areaChat;
    [SerializeField]
    private GameObject _areaEmotion;
    [SerializeField]
    private GameObject _areaPredefinedChat;
    [SerializeField]
    private GameObject _syncWaitingNotifyArea;
    [SerializeField]
    private GameObject _syncWaitingLoadingArea;
    [SerializeField]
    public Button _contestFinishBtn;
    [SerializeField]
    private PodoInputField _podoInput;

    private Animator _bgAnimator;

    /// <summary>
    /// Local x/y for the left (slot 0) and right (slot 1) avatar; z is set separately, starting at
    /// -7 for each walk-in.
    /// </summary>
    private Vector3[] avatarFinalPosList = new Vector3[2] { new Vector3(0.2f, 0.02f, 0), new Vector3(-0.4f, 0.02f, 0) };

    [SerializeField]
    public UGUIShowFadeTween _dimmer;
    [SerializeField]
    public UGUIShowFadeTween _dimmerSimple;

    [SerializeField]
    private ContestTournamentDialog _contestTournamentDialog;

    [SerializeField]
    private GameObject _areaParticle;

    [SerializeField] private Button _boastBtnFamily;
    [SerializeField] private GameObject _boastBtnFamilyRemainTimeObj;
    [SerializeField] private RemainTimeCounter _boastBtnFamilyRemainTime;
    [SerializeField] private GameObject _boastBtnFamilyReward;
    [SerializeField] private Text _boastBtnFamilyRewardAmt;
    [SerializeField] private PrefabLoader _boastFamilyCurrencyLoader;
    [SerializeField] private GameObject _boastBtnNeedJoinFamily;
    [SerializeField] private GameObject _boastBtnNeedFirstGrade;
    private UICurrencyIcon _boastFamilyCurrency;

    // Share
    [SerializeField] private GameObject _snsShareRewardObj;
    [SerializeField] private Text _snsShareRewardCnt;
    [SerializeField] private PrefabLoader _snsShareCurrencyLoader;
    [SerializeField] private GameObject            _resultBackBottomObj;
    [SerializeField] private GameObject            _resultRewardObj;
    [SerializeField] private RectTransform         _snsShareRect;

    private TasteCatchStagePrototype stageProto;
    private TouchScreenKeyboard touchKeyboard;
    private UIGridEx _resultRankGridList;
    public List<CContestGameRoom.Member> players;
    /// <summary>
    /// Holders for all finalists, kept so that a resume during loading continues
    /// LoadAvatarsPartially on the same list.
    /// </summary>
    private List<AvatarDataHolder> willBeLoadedAvatarHolder;
    public GameRoomStatePrototype roomStateForSync;
    /// <summary>
    /// End of the current vote, or the server's next sync time while unsynced; Update counts down
    /// to it and a pause clears it.
    /// </summary>
    public DateTime? roundEndDtm;
    /// <summary>
    /// Start of the room, derived by the processor from the room's creation time; Update counts
    /// down to it while waiting.
    /// </summary>
    private DateTime? roomStartDtm;
    /// <summary>
    /// Set to finalUserCnt - 1 in Init; a further pair is loaded only while currentRound is below
    /// it, so 8 finalists give 7 and round 7 loads no pair.
    /// </summary>
    private int roundNum;
    public int currentRound;
    /// <summary>
    /// Running counter that hands out avatar indexes in creation order; Init resets it to 0.
    /// </summary>
    private int avatarCreateCnt;
    /// <summary>
    /// Winning slot of the last vote, 0 for left and 1 for right.
    /// </summary>
    private int selectedPosition;
    private bool decisionMakingState;
    /// <summary>
    /// Own final rank; it starts at finalUserCnt and is replaced only when OnEndStageCoroutine
    /// finds the own account in the result list.
    /// </summary>
    private int myStageRank;
    private List<CReward> stageRewards;
    private string finalWinPlayerId;
    private LayeredAvatar finalWinAvatar;
    /// <summary>
    /// Real users counted when avatar loading ends, reported in the end log when leaving.
    /// </summary>
    private int realUserCnt;
    private bool avatarLoading;
    private bool allAvatarLoadingDone;
    /// <summary>
    /// Set when the stage ends or pings stop; LateUpdate and the pose code then act on the single
    /// winner, and Update stops ping checks.
    /// </summary>
    private bool isRoomEnd;
    /// <summary>
    /// Set by StartResultAvatarAnim; while stopping after the room ends, LateUpdate then holds the
    /// avatar at the origin.
    /// </summary>
    private bool isFinishBtnClicked;
    /// <summary>
    /// True while avatars walk in; LateUpdate keeps their rotation at zero for as long as it holds.
    /// </summary>
    private bool avatarWalking;
    /// <summary>
    /// True during the stop animation; LateUpdate keeps the avatars' x on their slot positions
    /// meanwhile.
    /// </summary>
    private bool avatarStopping;
    private bool isEmotionAreaShow;
    private bool isPredefinedChatAreaShow;
    /// <summary>
    /// Set to the negative of the larger stop offset in WaitUntilPose.
    /// </summary>
    protected float needStopPositionZ;
    private bool isErrorMsgShowing;
    /// <summary>
    /// Ping checks since the last received ping; OnSPingReceived resets it to 0.
    /// </summary>
    private int checkSPingCounter;
    public IContestProcessor contestProcessor;
    public CContestGameRoom gameRoom;
    public Action onDimmerEnabled;
    public Action onWaitingTimeDone;
    private int totalChatCnt;
    private int totalEmotionCnt;
    /// <summary>
    /// Last shown start countdown; UpdateRoomStartRemainSecs uses it to freeze the display while
    /// DelayGameStart is true.
    /// </summary>
    private int lastRemainSecs;
    /// <summary>
    /// Update skips its body until the sync clock reaches this time.
    /// </summary>
    private DateTime nextTick;

    /// <summary>
    /// Icon move time for a live vote; the fast value below is used when the result snaps every
    /// icon into place.
    /// </summary>
    private float fanNormalMoveDuration = 0.4f;
    private float fanFastMoveDuration = 0.15f;
    /// <summary>
    /// Index of the last loaded holder; -1 means none, so the first batch starts at holder 0.
    /// </summary>
    private int loadedAvatarIndex = -1;
    /// <summary>
    /// Avatars requested per loading batch.
    /// </summary>
    private int batchAvatarLoadCnt = 2;
    private float orgFov = 5f;
    private bool isStartWaiting = true;
    /// <summary>
    /// False between a pause and a finished resync; round events, votes and the vote countdown are
    /// skipped while it is false.
    /// </summary>
    private bool isSync = true;
    /// <summary>
    /// Ping checks allowed without a ping; CheckSPingCounter leaves the room once the counter
    /// passes it.
    /// </summary>
    private int checkSPingCounterThreashold = 15;
    /// <summary>
    /// Arrived users shown in the tutorial waiting room; -1 until LoadFirstDummyPlayer sets it.
    /// </summary>
    private int incomingNum = -1;

    public ContestFinalElectionPanel()
    {
        _showStatusBar = false;
    }

    /// <summary>
    /// Builds a one-line summary of the room key, user counts, icon count, both states and the
    /// server address, as "tcKey=…,realCnt=…,totalCnt=…" and so on.
    /// </summary>
    public override string GetPanelSpecificInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("tcKey=").Append(gameRoom.tasteCatchKey).Append(",");
        sb.Append("realCnt=").Append(gameRoom.GetRealUserCnt()).Append(",");
        sb.Append("totalCnt=").Append(gameRoom.GetMemberCount()).Append(",");
        sb.Append("iconCnt=").Append(_playerIconManager.GetIconCount()).Append(",");
        sb.Append("state=").Append(gameRoom.state).Append(",");
        sb.Append("contestState=").Append(gameRoom.contestState).Append(",");
        sb.Append("hostAndPort=").Append(gameRoom.hostAndPort);
        return sb.ToString();
    }

    /// <summary>
    /// Wires once-only hooks: the choice handler, the reward row binder, camera-animation events,
    /// the four predefined chat labels and the processor; per-game state is reset later in Init.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0);

        _choiceAnswerObj.OnChoiceHandler = OnChoiceAnswer;
        _rewardList.Binder = (indexer, go, dataObject) => {
            RewardListItemContext comp = go as RewardListItemContext;
            comp.data = dataObject as RewardListItemContext.DataPrototype;
        };

        _multicamAnim.onEventActive.Add(OnMultiCamAnimEventActivate);

        // Children "text1" to "text4" take labels for keys "predefinedChat1" to "predefinedChat4";
        // OnClickSendPredefinedChat sends the same keys.
        for (int i = 1; i <= 4; i++)
        {
            var text = _areaPredefinedChat.transform.Find("text" + i + "/back/text").GetComponent<Text>();
            text.text = ST.GetContestPredefinedChat("predefinedChat" + i);
        }

        _boastFamilyCurrencyLoader.EnsureLoad();
        _boastFamilyCurrency = _boastFamilyCurrencyLoader.GetObject<UICurrencyIcon>();

        contestProcessor = new NormalContestProcessor(this);
        _playersObj.SetActive(true);
        // Keeps the camera's authored field of view so Init can restore it after the result screen
        // sets it to 30.
        orgFov = _backCamera.fieldOfView;
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    /// <summary>
    /// While true, the start countdown is held still by pushing roomStartDtm later each tick; the
    /// tutorial toggles it.
    /// </summary>
    public bool DelayGameStart { get; set; }

    /// <summary>
    /// Runs its body once per INTERVAL_SECS. Before the start it counts down to roomStartDtm;
    /// during a synced vote it counts down to roundEndDtm; while unsynced it shows the wait for the
    /// next sync. The first two branches tell the processor once their time has passed.
    /// </summary>
    private void Update()
    {
        DateTime now = Util.SyncUtcNow;
        if (!nextTick.IsNull() && now < nextTick) {
            return;
        }

		if (isStartWaiting) {
			if (!roomStartDtm.IsNull ()) {
				// Passing the start time leaves the waiting phase; clearing isStartWaiting first
				// keeps the processor from being told twice.
				if (now > roomStartDtm)
                {
					isStartWaiting = false;
                    contestProcessor.OnWaitingTimeReachZero();
                }

                UpdateRoomStartRemainSecs(roomStartDtm.Value, DelayGameStart);
			}
		} else if (decisionMakingState && isSync) {
            UpdateRemainSecs (roundEndDtm);
            // The flag is cleared before the processor is called, so each vote is reported as
            // timed out only once.
            if (roundEndDtm != null && now > roundEndDtm) {
                decisionMakingState = false;
                contestProcessor.OnWaitingTimeReachZero();
            }
        } else if (!isSync) {
            UpdateSyncRemainSecs (roundEndDtm);
		}

        // Ping checks stop once the room has ended.
        if (!isRoomEnd) {
            contestProcessor.SPingCheck();
        }

        nextTick = now.AddSeconds(INTERVAL_SECS);
    }

    /// <param name="delayGameStart">
    ///     if true, keep the time counter on while users are joining.
    /// </param>
    void UpdateRoomStartRemainSecs(DateTime roomStartDtm, bool delayGameStart)
    {
        // Whole seconds to the start, clamped at 0. With delay on and a previous value, any drop
        // is added back: last 10, now 9 gives adjust 1, the start moves one second later and 10
        // stays shown.
        int remainSecs = (int) (Math.Max(0, (Util.GetRemainTime(roomStartDtm)).TotalSeconds));
            if (delayGameStart && lastRemainSecs > 0 && remainSecs != lastRemainSecs) {
                int adjust = lastRemainSecs - remainSecs;
                roomStartDtm = roomStartDtm.AddSeconds(adjust);
                // The parameter shadows the field; this writes the shifted time back so the next
                // tick counts from it.
                this.roomStartDtm = roomStartDtm;
                remainSecs = lastRemainSecs;
            }
            lastRemainSecs = remainSecs;

            string timeStr = remainSecs.ToString ();
            _roomStartRemainingTime.text = string.Format (ST.Get ("formatSyncRemainSecs"), timeStr);
    }

    /// <summary>
    /// Shows the whole seconds left in the vote, clamped at 0, and makes the label visible; it
    /// reads roundEndDtm.Value, so it needs a set time.
    /// </summary>
    void UpdateRemainSecs(DateTime? roundEndDtm)
    {
        int remainSecs = (int) (Math.Max(0, (Util.GetRemainTime(roundEndDtm.Value)).TotalSeconds));
        string time = "-";
        if (remainSecs >= 0) {
            time = remainSecs.ToString();
        }
        _labelRemainSecs.gameObject.SetActive(true);
        _labelRemainSecs.text = time;
    }

    /// <summary>
    /// With no time, or a time already passed, a spinner replaces the number while the panel waits
    /// for the server.
    /// </summary>
    void UpdateSyncRemainSecs(DateTime? roundEndDtm)
    {
        if (roundEndDtm == null || roundEndDtm < Util.SyncUtcNow) {
            _syncRemainSpinner.SetActive(true);
            _syncRemainTime.gameObject.SetActive(false);
        } else {
            _syncRemainSpinner.SetActive(false);
            _syncRemainTime.gameObject.SetActive(true);
            int remainSecs = (int) (Math.Max(0, (Util.GetRemainTime(roundEndDtm.Value)).TotalSeconds));
            string time = "-";
            if (remainSecs >= 0) {
                time = remainSecs.ToString();
            }
            _syncRemainTime.text = string.Format(ST.Get("formatSyncRemainSecs"), time);
        }
    }

    /// <summary>
    /// Starts music and fills directing per gender from the stage chosen for the own character's
    /// gender in the current room, then zeroes the chat and emotion counters reported on leave.
    /// </summary>
    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        contestProcessor.RegisterPauseResumeCallbacks();

        // Default own rank is the count of finalists, the value kept if the own id is never found
        // in the results.
        myStageRank = Def.contestDefinition.finalUserCnt;

        CTasteCatchDefinition tasteCatchDef = Def.GetTasteCatchDefinition(GameData.Character.gender.ToString());
        stageProto = tasteCatchDef.tasteCatchs[ContestGameData.instance.GameRoom.detailInfos[GameData.Character.gender].tasteCatch];
        SoundManager.PlayBgm(stageProto.statScore[0], true);

        CostumeStatType statType = stageProto.statScore[0];
        for (int i = 0; i < CONTEST_GENDER_NUM; i++) {
            Gender gender = (Gender) i;
            stageDirectingByGender[gender] = Def.GetSingleModeDefinition(gender).directing[statType];
        }

        totalChatCnt = 0;
        totalEmotionCnt = 0;
    }

    /// <summary>
    /// Teardown through Fini starts as soon as the panel begins to disappear.
    /// </summary>
    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        Fini();
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        SoundManager.StopBgm();
    }

    /// <summary>
    /// Music keeps playing when the panel is covered but stays active.
    /// </summary>
    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        if (!keepActivity) {
            SoundManager.StopBgm();
        }
    }

    /// <summary>
    /// The back key always asks before leaving and returns true to mark the key handled; leaving
    /// from here logs with isFinished false.
    /// </summary>
    public override bool OnHardwareBack(System.Action action = null)
    {
        UI.ShowMessageBoxST(
            "ContestLeave",
            () => {LeaveRoom(true, false, action);},
            hasCancel: false
        );
        return true;
    }

    /// <summary>
    /// Only the first error dialog opens; later calls return until Init clears the flag. The
    /// callback runs when the dialog closes.
    /// </summary>
    private void ShowMessageBoxOnError(string stKey, Action onCloseCallback)
    {
        if (isErrorMsgShowing) {
            return;
        }
        isErrorMsgShowing = true;
        UI.ShowMessageBoxST(
            stKey, 
            null, 
            false, 
            null, 
            (b) => { onCloseCallback.CallIfNotNull(); }, 
            false);
    }

    /// <summary>
    /// Tells the processor, optionally logs the end with real user count and duration, and moves to
    /// ContestMainPanel. Chat and emotion totals are sent only when logging and only by the room
    /// master.
    /// </summary>
    public void LeaveRoom(bool log, bool isFinished, Action action = null)
    {
        contestProcessor.OnGameRoomLeave();
        if (log) {
            PhoneInterface.logProvider.LogContestEnd(gameRoom.tasteCatchKey, realUserCnt, GameData.GetContentsDurationInSecs(), isFinished);
        }
        UI.DisappearTo<ContestMainPanel>();

        // 채팅, 이모지 방장이 종료시키는 경우에만 로그.
        if (log && gameRoom.masterCharacterId == GameData.Character.id) {
            PhoneInterface.analyzerProvider.Contest(GA.ContestAction.Chat, totalChatCnt);
            PhoneInterface.analyzerProvider.Contest(GA.ContestAction.Emotion, totalEmotionCnt);
        }
    }

    /// <summary>
    /// Stops what a game started: waiting and walk flags, server callbacks, pause hooks, particles,
    /// cutscene coroutines and all avatars. Used on disappear and on ping timeout.
    /// </summary>
    private void Fini()
    {
        isStartWaiting = false;
        avatarWalking = false;
        avatarStopping = false;

        roomStartDtm = null;
        UnregisterServerListener();
        contestProcessor.UnregisterPauseResumeCallbacks();

        _areaParticle.SetActive(false);

        StopCutscene();

        _avatarContext.RemoveAvatarAll();
        UI.instance.UIBackEnd.SetActive(true); // Panel 종료 시점에 반드시 다시 활성화해주도록 함.
        _contestTournamentDialog.Dispose();

        _playerIconManager.Dispose();
    }

    /// <summary>
    /// LateUpdate runs after animation, so these overrides beat clip motion: walking avatars keep
    /// zero rotation and stopping avatars keep their slot x, or x 0 for the single winner.
    /// </summary>
    void LateUpdate()
    {
        if (avatarWalking) {
            if (isRoomEnd) {
                finalWinAvatar.transform.localEulerAngles = Vector3.zero;
            } else {
                for (int i = 0; i < NUM_IN_STAGE; i++) {
                    ContestAvatarInfo tempContestAvatarInfo = contestAvatarInfo[i];
                    LayeredAvatar tempAvatar = _avatarContext.GetAvatar(tempContestAvatarInfo.AvatarIndex);
                    tempAvatar.transform.localEulerAngles = Vector3.zero;
                }
            }
        }
        if (avatarStopping) {
            if (isRoomEnd) {
                LayeredAvatar avatar = finalWinAvatar;
                // After the finish button the result avatar is held at the origin.
                if (isFinishBtnClicked) {
                    avatar.transform.localPosition = new Vector3(0, 0, 0);
                } else {
                    avatar.transform.localPosition = new Vector3(0, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                    avatar.ResetJiggleBones();
                }
            } else {
                for (int i = 0; i < NUM_IN_STAGE; i++) {
                    var contestAvatar = contestAvatarInfo[i];
                    LayeredAvatar tempAvatar = _avatarContext.GetAvatar(contestAvatar.AvatarIndex);
                    var posX = avatarFinalPosList[i].x;
                    tempAvatar.transform.localPosition = new Vector3(posX, tempAvatar.transform.localPosition.y, tempAvatar.transform.localPosition.z);
                    tempAvatar.ResetJiggleBones();
                }
            }
        }
    }

    #region Server Listener
    /// <summary>
    /// Assigning the static callbacks replaces any earlier handler, so this panel alone receives
    /// room events; called after lazy load and on resume.
    /// </summary>
    private void RegisterServerListener()
    {
        ContestGameData.OnStartContestLoadingEvent = OnStartContestLoading;
        ContestGameData.OnNextRoundEvent = OnNextRound;
        ContestGameData.OnStartDecisionMakingEvent = OnStartDecisionMaking;
        ContestGameData.OnDecisionMakingResultEvent = OnDecisionMakingResult;
        ContestGameData.OnEndStageEvent = OnEndStage;
        ContestGameData.OnOtherUserDecisionMakingEvent = OnOtherUserDecisionMaking;
        ContestGameData.OnJoinOtherUserEvent = OnJoinOtherUser;
        ContestGameData.OnLeaveOtherUserEvent = OnLeaveOtherUser;
        ContestGameData.OnGameRoomSyncEvent = OnGameRoomSync;
        ContestGameData.OnChatRecvEvent = OnRecvChat;
        ContestGameData.OnEmotionRecvEvent = OnRecvEmotion;
        ContestGameData.OnKickUserEvent = OnKickUser;
        ContestGameData.OnGameRoomSyncPlayersEvent = OnGameRoomSyncPlayers;
        ContestGameData.OnGameRoomShowFirstRoundInfoEvent = OnGameRoomShowFirstRoundInfo;

        Tcp.SPing.onSPingReceived = OnSPingReceived;
    }

    /// <summary>
    /// With every callback cleared, events during a pause are dropped; the resync later rebuilds
    /// state from a snapshot instead.
    /// </summary>
    private void UnregisterServerListener()
    {
        ContestGameData.OnStartContestLoadingEvent = null;
        ContestGameData.OnNextRoundEvent = null;
        ContestGameData.OnStartDecisionMakingEvent = null;
        ContestGameData.OnDecisionMakingResultEvent = null;
        ContestGameData.OnEndStageEvent = null;
        ContestGameData.OnOtherUserDecisionMakingEvent = null;
        ContestGameData.OnJoinOtherUserEvent = null;
        ContestGameData.OnLeaveOtherUserEvent = null;
        ContestGameData.OnGameRoomSyncEvent = null;
        ContestGameData.OnChatRecvEvent = null;
        ContestGameData.OnEmotionRecvEvent = null;
        ContestGameData.OnKickUserEvent = null;
        ContestGameData.OnGameRoomSyncPlayersEvent = null;
        ContestGameData.OnGameRoomShowFirstRoundInfoEvent = null;

        Tcp.SPing.onSPingReceived = null;
    }
    #endregion Server Listener

    /// <summary>
    /// Resets flags, UI areas, camera, maps and counters before a room is shown, reloads clips and
    /// hides the back bar. It has to run before OnUpdateGameRoom, since it clears the maps that
    /// call fills.
    /// </summary>
    private void Init()
    {
        // initial inits
        TurnOffAllDeemer();
        if (_dimmer.isActiveAndEnabled) {
            _dimmer.HideImmediate ();
        }
        if (_dimmerSimple.isActiveAndEnabled)
            _dimmerSimple.HideImmediate();

        isStartWaiting = true;
        isSync = true;
        isRoomEnd = false;
        isFinishBtnClicked = false;
        _contestResultPopup.gameObject.SetActive(false);
        avatarWalking = false;
        avatarStopping = false;
        avatarLoading = false;
        allAvatarLoadingDone = false;
        isErrorMsgShowing = false;
        isEmotionAreaShow = false;
        isPredefinedChatAreaShow = false;

        _leftChoiceText.text = string.Empty;
        _rightChoiceText.text = string.Empty;

        _areaUserNameDouble.SetActive(false);
        _areaUserNameSingle.SetActive(false);
        _charName1.text = string.Empty;
        _charName2.text = string.Empty;
        _loadingSlider.value = 0;

        loadedAvatarIndex = -1;

        finalWinPlayerId = null;
        finalWinAvatar = null;
        roomStartDtm = null;

        _textWaitingOtherUser.gameObject.SetActive(false);
        _areaParticle.SetActive(false);

        _playersObj.SetActive(true);

        checkSPingCounter = 0;

        // _bgAnimator comes from InitBackground, which has to have run before this.
        _bgAnimator.gameObject.SetActive(true);
        _multicamAnim.gameObject.SetActive(false);
        _backCamera.clearFlags = CameraClearFlags.SolidColor;
        _backCamera.transform.localPosition = new Vector3(0, 10, 50);
        _backCamera.fieldOfView = orgFov;

        npcChoiceMap.Clear();

        contestAvatarInfo.Clear();
        contestAvatarInfoMap.Clear();

        accountIdPlayersMap.Clear();
        accountIdInitCompMap.Clear();

        // Clears the shared list that GetCurrentMatchingPlayerIds refills each round.
        currentMatchingPlayerIds.Clear();

        avatarCreateCnt = 0;
        currentRound = 0;
        roundNum = Def.contestDefinition.finalUserCnt - 1;

        _playerIconManager.Init(this);

        animInfoMapByGender.Clear();
        animInfoMapByGender[Gender.w] = new Dictionary<string, EmotionAnimationClipInfo>();
        animInfoMapByGender[Gender.m] = new Dictionary<string, EmotionAnimationClipInfo>();
        LoadAnims();

        _labelRemainSecs.gameObject.SetActive(false);
        _contestFinishBtn.gameObject.SetActive(false);

        // The bottom back bar stays hidden during play; Fini and the finish button turn it on
        // again.
        UI.instance.UIBackEnd.SetActive(false);

        // The dialog is switched on only for its Init and hidden again until a round result or
        // start is shown.
        _contestTournamentDialog.gameObject.SetActive(true);
        _contestTournamentDialog.Init();
        _contestTournamentDialog.gameObject.SetActive(false);

        _areaContestConcept.SetActive (true);
        _contestConceptText.text = ST.GetContestTitle (ContestGameData.instance.Proto.titleTC);

        _areaChat.SetActive(true);
    }

    /// <summary>
    /// Takes the server's player list and adds icons; while waiting, bots are held back by
    /// LoadPlayerIcon and the counter shows GetRealPlayerCnt.
    /// </summary>
    public void OnGameRoomSyncPlayers(List<CContestGameRoom.Member> players)
    {
        this.players = players;
        foreach (var player in players) {
            LoadPlayerIcon(player);
        }

        if (isStartWaiting) {
            _areaStartWaitingRect.SetCurrentUserCnt(GetRealPlayerCnt());
        }
    }

    /// <summary>
    /// Registers a member and adds its icon. Bots are held back during waiting unless forced, so
    /// they appear when loading ends; a repeated id overwrites its map entry.
    /// </summary>
    public void LoadPlayerIcon(CContestGameRoom.Member player, bool forceLoadBot = false)
    {
        if (!forceLoadBot && isStartWaiting && player.isBot) {
            return;
        }

        accountIdPlayersMap[player.ownerId] = player;
        _playerIconManager.AddPlayer(player);
        accountIdInitCompMap[player.ownerId] = true;
    }
    
    /// <summary>
    /// Stores the room globally and locally, derives the start time from the creation time, and
    /// lets the processor sync icons and player info from the players field.
    /// </summary>
    private void OnUpdateGameRoom(CContestGameRoom gameRoom)
    {
        ContestGameData.instance.UpdateGameRoom(gameRoom);
        this.gameRoom = gameRoom;

        roomStartDtm = contestProcessor.GetRoomStartDtm(gameRoom.createdDtm);

        contestProcessor.PlayerIconSync(gameRoom.players);
        contestProcessor.SetPlayerInfo(players);
    }
    
    /// <summary>
    /// Loads the full 3D background named by the own gender's directing; stageDirectingByGender
    /// must be filled first.
    /// </summary>
    public override void InitBackground() {
        base.InitBackground();
        _bgAnimator = _avatarContext.ShowBg(stageDirectingByGender[GameData.Character.gender].bg, AvatarContext.BGType.Full3D)
                .GetComponent<Animator>();
    }
    
    /// <summary>
    /// 새로 게임이 시작할 때마다 Avatar Info를 생성
    /// </summary>
    private void MakeContestAvatarInfo(int index, string playerAccountId)
    {
        // 한 번 정보가 생성되면 같은 인스턴스를 사용함
        if (contestAvatarInfoMap.ContainsKey(playerAccountId)) {
            // An account that already has info reuses it, filling slot index by replacing or
            // appending, so its avatar is not built again.
            if (contestAvatarInfo.Count > index) {
                contestAvatarInfo[index] = contestAvatarInfoMap[playerAccountId];
            } else {
                contestAvatarInfo.Add(contestAvatarInfoMap[playerAccountId]);
            }
            return;
        }

        // A new info takes the next avatar index and a holder built from the member, so the
        // account must already be in accountIdPlayersMap.
        ContestAvatarInfo newContestAvatarInfo = new ContestAvatarInfo();
        AvatarDataHolder avatarDataHolder = GetAvatarDataHolder(accountIdPlayersMap[playerAccountId]);
        newContestAvatarInfo.Modify(avatarDataHolder, avatarCreateCnt++, playerAccountId);
        contestAvatarInfoMap[playerAccountId] = newContestAvatarInfo;

        if (contestAvatarInfo.Count > index) {
            contestAvatarInfo[index] = newContestAvatarInfo;
        } else {
            contestAvatarInfo.Add(newContestAvatarInfo);
        }
    }

    /// <summary>
    /// Loads "&lt;loadName&gt;.fbx" as clips under key name unless the key exists; loadName
    /// defaults to name.
    /// </summary>
    private void LoadAnimByName(Dictionary<string, EmotionAnimationClipInfo> animInfoMap, string name, string loadName = null)
    {
        if (animInfoMap.ContainsKey(name)) {
            return;
        }
        if (loadName.IsNullOrEmpty()) {
            loadName = name;
        }
        AnimationClipHolder animationClipHolder = ABManager.LoadAsset<AnimationClipHolder>(loadName + ".fbx");
        var newAnimInfo = new EmotionAnimationClipInfo();
        newAnimInfo.clips = animationClipHolder.animationClips;
        animInfoMap[name] = newAnimInfo;
    }

    /// <summary>
    /// For each gender, loads the ceremony, result and action sequences from NPC settings of that
    /// gender's own stage in the room, plus walk and stop from its directing, then the idle
    /// holders.
    /// </summary>
    private void LoadAnims()
    {
        for (int i = 0; i < 2; i++) {
            Gender gender = (Gender)i;
            AnimationClipHolder animationClipHolder;
            CNpcDefinition gNpcDef = Def.GetNpcDefinition(gender);
            CContestDefinition gContestDef = Def.GetContestDefinition(gender);
            CTasteCatchDefinition gTasteCatchDef = Def.GetTasteCatchDefinition(gender.ToString());
            TasteCatchStagePrototype tc = gTasteCatchDef.tasteCatchs[ContestGameData.instance.GameRoom.detailInfos[gender].tasteCatch];
            CostumeStatType statType = tc.statScore[0];
            SingleModeDirectingPrototype stageDirecting = Def.GetSingleModeDefinition(gender).directing[statType];

            var animInfoMap = animInfoMapByGender[gender];

            // 선택받은 쪽
            NpcAniPrototype aniSettingInfo = gNpcDef.npcAnis[gContestDef.anim.winningAnim];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "winning", true);

            // 선택 안받은 쪽
            aniSettingInfo = gNpcDef.npcAnis[gContestDef.anim.losingAnim];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "losing", true);

            // 최종 승자
            aniSettingInfo = gNpcDef.npcAnis[gContestDef.anim.winnerCeremonyAnim];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "winnerCeremony", true);

            // 결과창 화면에서 만족  
            aniSettingInfo = gNpcDef.npcAnis[gContestDef.anim.resultHappyAnim];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "resultHappy", true);

            // 결과창 화면에서 불만족
            aniSettingInfo = gNpcDef.npcAnis[gContestDef.anim.resultSadAnim];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "resultSad", true);

            aniSettingInfo = gNpcDef.npcAnis[tc.npcAnis[0]];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "action0", true);

            aniSettingInfo = gNpcDef.npcAnis[tc.npcAnis[1]];
            aniSettingInfo.GetAnimSequence(out animationClipHolder, ref animInfoMap, "action1", true);

            // Walk takes the looping variant of the contest animation and stop the base clip;
            // WaitUntilPose reads the first "stop" clip's length.
            LoadAnimByName(animInfoMap, "walk", stageDirecting.contestAni + "_Loop");
            LoadAnimByName(animInfoMap, "stop", stageDirecting.contestAni);
        }

        idle[Gender.w] = ABManager.LoadAsset<AnimationClipHolder>("a_stand01.fbx");
        idle[Gender.m] = ABManager.LoadAsset<AnimationClipHolder>("a_m_cut_09.fbx");
    }

    /// <summary>
    /// NPC members load a text asset named from tcKey and a two-digit npcIndex (key "ab", index 3
    /// gives "ab_03") and deserialize its costume; other members are built from the member with
    /// "stand".
    /// </summary>
    private AvatarDataHolder GetAvatarDataHolder(CContestGameRoom.Member member)
    {
        AvatarDataHolder avatarDataHolder = null;

        var gameRoom = ContestGameData.instance.GameRoom;

        if (member.isNPC) {
            TextAsset avatarData;
            avatarData = (TextAsset) ABManager.LoadAsset(string.Format("{0}_{1:00}", member.tcKey, member.npcIndex), typeof(TextAsset));
            NPCCostumeInfo npcCostume = JsonMapper.Deserialize<NPCCostumeInfo>(avatarData.text);
            avatarDataHolder = AvatarDataHolder.Make(npcCostume);
        } else {
            avatarDataHolder = AvatarDataHolder.Make(member, "stand", false);
        }
        return avatarDataHolder;
    }
    
    /// <summary>
    /// On appear: reset, apply the current room, show the waiting area with the current icon count
    /// and reset the choice UI.
    /// </summary>
    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        if (appearing) {
            Init();

            OnUpdateGameRoom(ContestGameData.instance.GameRoom);

            _areaStartWaitingRect.Show ();
            _areaStartWaitingRect.SetCurrentUserCnt (_playerIconManager.GetIconCount ());
            _choiceAnswerObj.Reset(0, true);
        }
        yield break;
    }

    /// <summary>
    /// Listeners are registered only after the base lazy load, so no room event arrives before Init
    /// has run.
    /// </summary>
    protected override IEnumerator OnLazyLoadDone ()
    {
        yield return base.OnLazyLoadDone ();
        RegisterServerListener ();
        contestProcessor.OnGameRoomLoadDone ();
    }

    public void SetAvatarVisible (bool isVisible) {
        _avatarContext.SetAllAvatarVisible (isVisible);
    }

    private void SetLoadingRect(bool isActive)
    {
        _loadingRect.SetActive(isActive);
    }

    /// <summary>
    /// Turning the overlay on always returns it to its notice view;
    /// SetSyncWaitingDeemerLoadingState switches to the loading view.
    /// </summary>
    private void SetSyncWaitingDeemer(bool isActive)
    {
        if (isActive) {
            _syncWaitingLoadingArea.SetActive(false);
            _syncWaitingNotifyArea.SetActive(true);
        }
        _syncWaitingDeemer.SetActive(isActive);
    }

    private void SetSyncWaitingDeemerLoadingState()
    {
        _syncWaitingNotifyArea.SetActive(false);
        _syncWaitingLoadingArea.SetActive(true);
    }

    private void TurnOffAllDeemer()
    {
        SetLoadingRect(false);
        SetSyncWaitingDeemer(false);
    }

    private int GetRealPlayerCnt()
    {
        // Shows the list size less one, so 5 members show 4.
        return players.Count - 1;
    }

    /// <summary>
    /// Joins count only while waiting and only once per account; choice -1 puts the icon on neither
    /// side.
    /// </summary>
    private void OnJoinOtherUser(CContestGameRoom.Member player)
    {
        if (isStartWaiting) {
            if (accountIdInitCompMap.ContainsKey(player.ownerId) && accountIdInitCompMap[player.ownerId])
                return;

            player.choice = -1;
            this.players.Add(player);
            LoadPlayerIcon(player);
            _areaStartWaitingRect.SetCurrentUserCnt(GetRealPlayerCnt());
        }
    }

    /// <summary>
    /// Unknown ids are ignored. A removed user leaves the list, maps and icons; otherwise the
    /// member is marked NPC and keeps its place, and later avatar builds use NPC data.
    /// </summary>
    private void OnLeaveOtherUser(string playerAccountId, bool userRemove)
    {
        if (!accountIdInitCompMap.ContainsKey(playerAccountId))
            return;

        CContestGameRoom.Member member = accountIdPlayersMap[playerAccountId];

        if (userRemove) {
            players.RemoveAll(p => p.ownerId == playerAccountId);
            accountIdPlayersMap.Remove(member.ownerId);
            _playerIconManager.RemovePlayer(member.ownerId);

            accountIdInitCompMap.Remove (member.ownerId);
            _areaStartWaitingRect.SetCurrentUserCnt (GetRealPlayerCnt ());
        } else {
            member.isNPC = true;
        }
    }

    #region First Round Events
    /// <summary>
    /// Server start signal: leave waiting, apply the room, mark the AvatarLoading state, hide the
    /// choice UI and start batch loading.
    /// </summary>
    private void OnStartContestLoading(CContestGameRoom gameRoom)
    {
        isStartWaiting = false;
        _areaStartWaitingRect.Hide();
        OnUpdateGameRoom(gameRoom);
        this.gameRoom.contestState = CContestGameRoom.ContestState.AvatarLoading;

        _choiceAnswerObj.Hide();

        avatarLoading = true;
        StartLoadAllAvatar();
    }

    /// <summary>
    /// Loading begins only once the simple dimmer is shown, so avatars are built behind it; the
    /// room master also reports the real user count.
    /// </summary>
    private void StartLoadAllAvatar()
    {
        _areaContestConcept.SetActive(false);
        SetLoadingRect(true);
        _dimmerSimple.Show(null, () => {
            willBeLoadedAvatarHolder = InitAndGetAllAvatarDataHolders();
            LoadAvatarsPartially(loadedAvatarIndex, batchAvatarLoadCnt, willBeLoadedAvatarHolder);
        });

        if (gameRoom.masterCharacterId == GameData.Character.id) {
            PhoneInterface.analyzerProvider.Contest(GA.ContestAction.RoomUser, gameRoom.GetRealUserCnt());
        }
    }

    /// <summary>
    /// Loads holders startIndex+1 to startIndex+cnt, then recurses from the callback. With 4
    /// holders and cnt 2: from -1 loads 0 and 1 (loaded index 1), then 2 and 3 (index 3), then 3+1
    /// &gt;= 4 ends.
    /// </summary>
    private void LoadAvatarsPartially(int startIndex, int cnt,
        List<AvatarDataHolder> holders)
    {
        if (startIndex + 1 >= holders.Count) {
            StartCoroutine(OnAllAvatarLoadDone());
            return;
        }

        var buffer = new List<AvatarDataHolder>();

        for (int i = 0; i < cnt; i++) {
            _avatarContext.RemoveAvatar(startIndex + 1);
            int index = startIndex + 1 + i;
            if (index >= holders.Count) {
                break;
            }
            buffer.Add(holders[index]);
        }
        
        var ar = _avatarContext.AddAvatar(buffer, true);
        Util.RunIfAsyncRequestDone(this, ar, (b) => {
            // Advances by the full cnt; a shorter last batch overshoots, which still meets the end
            // test on the next call.
            loadedAvatarIndex += cnt;
            // Progress uses the finalist count as denominator: loaded index 1 of 8 shows 0.25.
            float loadProgress = (float) (loadedAvatarIndex + 1) / Def.contestDefinition.finalUserCnt;
            _loadingSlider.value = loadProgress;
            LoadAvatarsPartially(loadedAvatarIndex, batchAvatarLoadCnt, holders);
        });
    }
    
    /// <summary>
    /// After loading: count real users, add every icon including bots, wait a second, set up hidden
    /// avatars, spread icons before round 1, fill the dialog with the first finalUserCnt players,
    /// wait, then notify the processor.
    /// </summary>
    private IEnumerator OnAllAvatarLoadDone ()
    {
        avatarLoading = false;
        allAvatarLoadingDone = true;
        _textWaitingOtherUser.gameObject.SetActive(true);

        for (int i = 0; i < players.Count; i++) {
            if (!players[i].isBot && !players[i].isNPC) {
                realUserCnt++;
            }
            LoadPlayerIcon(players[i]);
        }

        yield return new WaitForSeconds(1);

        InitAllAvatars ();
        float iconMoveTime = 0;
        // Icons spread only before the first round; otherwise the wait below is zero.
        if (currentRound < 1) {
            iconMoveTime = InitPosPlayerIcons ();
        }
        for (int i = 0; i < Def.contestDefinition.finalUserCnt; i++) {
            _contestTournamentDialog.AddPlayer (players [i]);
        }

        // InitPosPlayerIcons returns 0.7, so this waits 1.4 seconds for the icons to settle.
        yield return new WaitForSeconds(iconMoveTime * 2);   // 아이콘 이동 후에 시작

        contestProcessor.OnGameRoomLoadDone();
    }

    private void OnGameRoomShowFirstRoundInfo()
    {
        StartCoroutine(_OnGameRoomShowFirstRoundInfo());
    }

    /// <summary>
    /// Once the dialog has appeared every avatar is hidden, since null keeps none.
    /// </summary>
    private IEnumerator AppearTournamentInfo(bool forceRemoveCover)
    {
        yield return _contestTournamentDialog.Appear(forceRemoveCover);
        RemoveAvatarsExcept(null);
    }

    /// <summary>
    /// Clears overlays and dimmers, raises the dialog and announces round 1 as players[0] against
    /// players[1], the same two that fill the stage slots.
    /// </summary>
    private IEnumerator _OnGameRoomShowFirstRoundInfo()
    {
        TurnOffAllDeemer();
        if (_dimmer.isActiveAndEnabled)
            yield return _dimmer.Hide();
        if (_dimmerSimple.isActiveAndEnabled)
            yield return _dimmerSimple.Hide();
        yield return AppearTournamentInfo(false);
        yield return _contestTournamentDialog.RollerUp();
        yield return _contestTournamentDialog.ShowRoundStart(1, players[0], players[1]);

        contestProcessor.OnGameRoomLoadDone();
    }

    /// <summary>
    /// Makes fresh info and a holder for each of the first finalUserCnt players in list order,
    /// overwriting map entries; the first two fill the left and right slots.
    /// </summary>
    private List<AvatarDataHolder> InitAndGetAllAvatarDataHolders()
    {
        var holders = new List<AvatarDataHolder>();
        for (int i = 0; i < Def.contestDefinition.finalUserCnt; i++) {
            string playerAccountId = players[i].ownerId;
            ContestAvatarInfo newContestAvatarInfo = new ContestAvatarInfo();
            AvatarDataHolder avatarDataHolder = GetAvatarDataHolder(accountIdPlayersMap[playerAccountId]);
            newContestAvatarInfo.Modify(avatarDataHolder, avatarCreateCnt++, playerAccountId);
            contestAvatarInfoMap[playerAccountId] = newContestAvatarInfo;
            holders.Add(avatarDataHolder);

            if (i < NUM_IN_STAGE) {
                contestAvatarInfo.Add(newContestAvatarInfo);
            }
        }
        return holders;
    }

    /// <summary>
    /// For each player with info: z -0.4 for Gender.w and 0 otherwise, an emotion controller set up
    /// with idle and the gender's clips, then hidden until a round shows it.
    /// </summary>
    private void InitAllAvatars()
    {
        foreach (var player in players) {
            if (!contestAvatarInfoMap.ContainsKey(player.ownerId)) {
                continue;
            }

            LayeredAvatar avatar = _avatarContext.GetAvatar(contestAvatarInfoMap[player.ownerId].AvatarIndex);
            avatar.transform.localPosition = new Vector3(avatar.transform.localPosition.x, avatar.transform.localPosition.y,
                avatar.gender == Gender.w ? -0.4f : 0f);

            // init EmotionAnimationController
            EmotionAnimationController ec = avatar.EmotionAnimationController;
            ec.Init(idle[avatar.gender].animationClips[0], animInfoMapByGender[avatar.gender]);
            avatar.gameObject.SetActive(false);
        }

        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }
    }
    #endregion First Round Events

    #region Events
    /// <summary>
    /// Prepares the two current slots at their slot x/y and z -7 with zero rotation, hidden until
    /// AppearBothAvatar.
    /// </summary>
    private void InitAvatarsPerRound()
    {
        var avatars = new List<LayeredAvatar>() { _avatarContext.GetAvatar(GetAvatarIndex(true)), _avatarContext.GetAvatar(GetAvatarIndex(false)) };

        for (int i = 0; i < avatars.Count; i++) {
            LayeredAvatar avatar = avatars[i];

            avatar.transform.localPosition = new Vector3(avatarFinalPosList[i].x, avatarFinalPosList[i].y, -7);
            avatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            // init EmotionAnimationController
            EmotionAnimationController ec = avatar.EmotionAnimationController;
            ec.Init(idle[avatar.gender].animationClips[0], animInfoMapByGender[avatar.gender]);

            avatar.gameObject.SetActive(false);
        }

        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }
    }

    /// <summary>
    /// Each icon starts moving after a random delay in [0, 0.7) seconds, to the left when its
    /// choice is 0; the 0.7 is returned so the caller can wait.
    /// </summary>
    private float InitPosPlayerIcons()
    {
        var initTime = 0.7f;
        var moveTime = ContestPlayerIconManager.ICON_MOVE_DURATION;

        foreach (var player in players) {
            var playerAccountId = player.ownerId;
            var initMoveTime = initTime * UnityEngine.Random.value;
            _playerIconManager.MovePlayer(playerAccountId, player.choice == 0, moveTime, initMoveTime);
        }
        
        return initTime;
    }

    /// <summary>
    /// Ignored while unsynced. Advances the round, stores NPC votes, clears the last result, shows
    /// names and starts the walk-in.
    /// </summary>
    private void OnNextRound(Dictionary<string, int> npcChoiceMap)
    {
        if (!isSync) {
            return;
        }

        currentRound++;
        gameRoom.contestState = CContestGameRoom.ContestState.IngameAvatarCutScene;
        this.npcChoiceMap = npcChoiceMap;
        HideChoiceResult();
        InitRound();
        TurnOffAllDeemer();
        StartCoroutine(OnNextRoundCoroutine());
    }

    /// <summary>
    /// Hides all but the pair, closes the dialog, walks both in, starts the camera flow and resets
    /// the choice UI, then waits for the stop pose before handing back to the processor.
    /// </summary>
    private IEnumerator OnNextRoundCoroutine()
    {
        _choiceAnswerObj.Hide();
       
        RemoveAvatarsExcept(GetCurrentMatchingPlayerIds());
        if (_dimmer.isActiveAndEnabled)
            _dimmer.Hide();
        if (_dimmerSimple.isActiveAndEnabled)
            _dimmerSimple.Hide();

        yield return _contestTournamentDialog.Disappear();
        yield return AppearBothAvatar();

        PlayCameraWork();
            
        _labelRemainSecs.text = string.Empty;
        _choiceAnswerObj.Reset(0.3f, false);

        // set pose to main avatar
        yield return WaitUntilPose();

        // A pause clears isSync, which ends this wait and skips the processor call below.
        while(avatarWalking && isSync) {
            yield return 0;
        }

        if (!isSync) {
            yield break;
        }
        contestProcessor.OnGameRoomLoadDone();
    }

    /// <summary>
    /// The camera speed is read from the Gender.w walking entry whatever the avatars' genders are.
    /// </summary>
    private void PlayCameraWork()
    {
        _multicamAnim.gameObject.SetActive(true);
        float camAniSpeed = Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].camAniSpeed;
        _multicamAnim.CrossFadeAnim("mainCamFlow", camAniSpeed);
        _bgAnimator.CrossFade("main", 0.1f);
    }

    private void ShowChoiceResult(int left, int right)
    {
        _leftChoiceResultTextArea.Show(null, null);
        _leftChoiceText.text = left.ToString() + ST.Get("unitPerson");
        _rightChoiceResultTextArea.Show(null, null);
        _rightChoiceText.text = right.ToString() + ST.Get("unitPerson");
    }

    private void HideChoiceResult()
    {
        _leftChoiceResultTextArea.Hide(null, null);
        _rightChoiceResultTextArea.Hide(null, null);
    }

    /// <summary>
    /// Names for slots 0 and 1; players get "name(owner)" and NPCs only their name.
    /// </summary>
    private void InitRound()
    {
        CContestGameRoom.Member leftPlayer = accountIdPlayersMap[contestAvatarInfo[0].accountId];
        CContestGameRoom.Member rightPlayer = accountIdPlayersMap[contestAvatarInfo[1].accountId];

        _areaUserNameDouble.SetActive(true);
        _charName1.text = leftPlayer.isNPC ? leftPlayer.name : leftPlayer.name + "(" + leftPlayer.ownerName + ")";
        _charName2.text = rightPlayer.isNPC ? rightPlayer.name : rightPlayer.name + "(" + rightPlayer.ownerName + ")";
    }
    
    /// <summary>
    /// Fills slots 0 and 1 for the next pair; only accounts without info add holders, so returning
    /// players reuse their avatars. New avatars are awaited, both set up, then avatarLoading
    /// cleared.
    /// </summary>
    private IEnumerator LoadCurRoundAvatar(List<string> nextPlayerAccountIds)
    {
        avatarLoading = true;
        var holders = new List<AvatarDataHolder>();
        for (int i = 0; i < nextPlayerAccountIds.Count; i++) {
            string playerAccountId = nextPlayerAccountIds[i];

            if (contestAvatarInfoMap.ContainsKey(playerAccountId)) {
                MakeContestAvatarInfo(i, playerAccountId);
            } else {
                MakeContestAvatarInfo(i, playerAccountId);
                holders.Add(contestAvatarInfo[i].AvatarDataHolder);
            }
        }

        if (holders.Count > 0) {
            var ar = _avatarContext.AddAvatar(holders, true);
            while (!ar.isDone) {
                yield return 0;
            }
        }

        InitAvatarsPerRound();
        avatarLoading = false;
    }

    /// <summary>
    /// Waits for LoadCurRoundAvatar, shows both with default faces at z -7, waits for both to
    /// apply, aims the camera rig at them, then starts "walk" a frame later.
    /// </summary>
    private IEnumerator AppearBothAvatar()
    {
        while (avatarLoading) {
            yield return 0;
        }

        LayeredAvatar leftAvatar = _avatarContext.GetAvatar(GetAvatarIndex(true));
        LayeredAvatar rightAvatar = _avatarContext.GetAvatar(GetAvatarIndex(false));

        leftAvatar.gameObject.SetActive(true);
        rightAvatar.gameObject.SetActive(true);

        leftAvatar.SetFacialExpression("default");
        var ar1 = leftAvatar.Apply(false);
        rightAvatar.SetFacialExpression("default");
        var ar2 = rightAvatar.Apply(false);

        leftAvatar.transform.localPosition = new Vector3(avatarFinalPosList[0].x, avatarFinalPosList[0].y, -7);
        leftAvatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
        rightAvatar.transform.localPosition = new Vector3(avatarFinalPosList[1].x, avatarFinalPosList[1].y, -7);
        rightAvatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
        while (!ar1.isDone || !ar2.isDone) {
            yield return 0;
        }

        _multicamAnim.forGender = leftAvatar.gender;
        _multicamAnim.targets.Clear();
        _multicamAnim.targets.Add(leftAvatar.transform);
        _multicamAnim.targets.Add(rightAvatar.transform);

        yield return 0;
			
        leftAvatar.EmotionAnimationController.Play("walk", applyFacialTransition: true);
        rightAvatar.EmotionAnimationController.Play("walk", applyFacialTransition: true);

        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }

        leftAvatar.gameObject.SetActive(true);
        rightAvatar.gameObject.SetActive(true);

        avatarWalking = true;
    }

    /// <summary>
    /// Stop distance uses the larger stop speed, the shorter stop clip and the larger offset of
    /// both genders: speed 2, clip 0.5 s, offset 0.3 give 1.3, so the stop fires once the left
    /// avatar passes z -1.3.
    /// </summary>
    private IEnumerator WaitUntilPose()
    {
        LayeredAvatar leftAvatar = _avatarContext.GetAvatar(GetAvatarIndex(true));
        float stopSpeed = Mathf.Max(Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].stop,
            Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.m].walkingAni].stop);
        float duration = Mathf.Min(animInfoMapByGender[Gender.w]["stop"].clips[0].length, animInfoMapByGender[Gender.m]["stop"].clips[0].length);
        float needStopDistOffset = Mathf.Max(Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].fsDistOffset,
            Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.m].walkingAni].fsDistOffset);
        needStopPositionZ = -needStopDistOffset;
        float needStopDist = stopSpeed * duration + needStopDistOffset;

        while (true) {
            // Only the left avatar is checked; both start at z -7.
            if (leftAvatar.transform.localPosition.z > -needStopDist) {
                // DoProcessCEvent picks one camera number from this list.
                DoProcessCEvent("[3, 10, 11]");
                StartCoroutine(_DoProcessSetPoseMainAvatar());
                break;
            }
            yield return 0;
        }
    }
    
    /// <summary>
    /// Turns both to face forward over 0.3 s the short way, to 359.9 from y 180 or more and to 0
    /// otherwise, then plays the win and lose clips and waits for the longer, capped at 3 s.
    /// </summary>
    private IEnumerator AnimateWinLose(int winAvatarIndex, int loseAvatarIndex)
    {
        // rotate first
        LayeredAvatar winAvatar = _avatarContext.GetAvatar(winAvatarIndex);
        LayeredAvatar loseAvatar = _avatarContext.GetAvatar(loseAvatarIndex);
        var winAvatarStartEuler = winAvatar.transform.localEulerAngles;
        var winAvatarEndEuler = winAvatarStartEuler.y >= 180 ? new Vector3(0, 359.9f, 0) : Vector3.zero;
        var loseAvatarStartEuler = loseAvatar.transform.localEulerAngles;
        var loseAvatarEndEuler = loseAvatarStartEuler.y >= 180 ? new Vector3(0, 359.9f, 0) : Vector3.zero;

        Util.RollUp(this, 0.3f, 0, 1, (f) => {
            winAvatar.transform.localEulerAngles = Vector3.Lerp(winAvatarStartEuler, winAvatarEndEuler, f);
            loseAvatar.transform.localEulerAngles = Vector3.Lerp(loseAvatarStartEuler, loseAvatarEndEuler, f);
        }, null, null, () => {
            winAvatar.transform.localEulerAngles = Vector3.zero;
            loseAvatar.transform.localEulerAngles = Vector3.zero;
            winAvatar.ResetJiggleBones();
            loseAvatar.ResetJiggleBones();
        });

        float maxAnimLength = 3f;
        float longAnimLength = 0;

        EmotionAnimationController winnerEc = winAvatar.EmotionAnimationController;
        longAnimLength = Mathf.Max(winnerEc.Play("winning0"), longAnimLength);

        EmotionAnimationController loserEc = loseAvatar.EmotionAnimationController;
        longAnimLength = Mathf.Max(loserEc.Play("losing0"), longAnimLength);

        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }

        yield return new WaitForSeconds(Mathf.Min(maxAnimLength, longAnimLength));
    }


    /// <summary>
    /// Levels the pair's z, plays "stop" on both and keeps avatarStopping until 0.1 s before the
    /// left clip ends, then plays the ceremony at room end or each slot's action, using idle when
    /// Play returns no length.
    /// </summary>
    private IEnumerator _DoProcessSetPoseMainAvatar()
    {
        {
            LayeredAvatar leftAvatar = _avatarContext.GetAvatar(GetAvatarIndex(true));
            LayeredAvatar rightAvatar = _avatarContext.GetAvatar(GetAvatarIndex(false));

            SetAvatarZPosIdentical(leftAvatar, rightAvatar);

            EmotionAnimationController ec = leftAvatar.EmotionAnimationController;
            float stopTime = ec.Play("stop");

            ec = rightAvatar.EmotionAnimationController;
            ec.Play("stop");
            // LateUpdate keeps the slot x from here until the stop clip is nearly over.
            avatarStopping = true;
            if (MonoSingleton<GlobalPhysicManager>.instance) {
                MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
            }

            //continuously chase camera
            yield return new WaitForSeconds(stopTime - 0.1f);
        }

        avatarStopping = false;
        avatarWalking = false;

        // At room end finalWinAvatar has been set in OnEndStageCoroutine.
        if (isRoomEnd) {
            var ec = finalWinAvatar.EmotionAnimationController;
            ec.Play("winnerCeremony0");
        } else {
            LayeredAvatar leftAvatar = _avatarContext.GetAvatar(GetAvatarIndex(true));
            LayeredAvatar rightAvatar = _avatarContext.GetAvatar(GetAvatarIndex(false));

            EmotionAnimationController ec = leftAvatar.EmotionAnimationController;
            float duration = ec.Play("action00");		
            if (duration <= 0) {
                ec.AnimIdle();
            }

            ec = rightAvatar.EmotionAnimationController;
            duration = ec.Play("action10");		
            if (duration <= 0) {
                ec.AnimIdle();
            }
        }

        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }

        yield return null;
    }

    /// <summary>
    /// Reads slot 0 for left and slot 1 for right; both slots must be filled.
    /// </summary>
    private int GetAvatarIndex(bool isLeft)
    {
        int avatarIndex = isLeft ? contestAvatarInfo[0].AvatarIndex : contestAvatarInfo[1].AvatarIndex;
        return avatarIndex;
    }

    private void MoveIcon(string accountId, bool isLeft, float duration)
    {
        _playerIconManager.MovePlayer(accountId, isLeft, duration, 0);
    }

    /// <summary>
    /// Ignored while unsynced. The own icon moves at once, then the processor receives 0 for left
    /// or 1 for right.
    /// </summary>
    private void OnChoiceAnswer(bool isLeft)
    {
        if (!isSync) {
            return;
        }

        int choice = isLeft ? 0 : 1;

        MoveIcon(GameData.Account.id, isLeft, fanNormalMoveDuration);
        contestProcessor.OnDecisionMaking(choice);
    }

    private void OnOtherUserDecisionMaking(string accountId, int choice)
    {
        // The own vote echo is skipped, since OnChoiceAnswer already moved that icon.
        if (accountId == GameData.Account.id) {
            return;
        }

        if (!accountIdInitCompMap.ContainsKey(accountId) || !accountIdInitCompMap[accountId])
            return;

        MoveIcon(accountId, choice == 0, fanNormalMoveDuration);
    }

    /// <summary>
    /// Counts votes and snaps every icon to its side even when unsynced, but the animation runs
    /// only when synced. Ties go right: 3 to 3 sets selectedPosition 1.
    /// </summary>
    private void OnDecisionMakingResult(Dictionary<string, int> choiceMap, List<string> nextPlayerIds)
    {
        gameRoom.contestState = CContestGameRoom.ContestState.IngameDecisionMakingResult;

        int leftNum = 0;
        int rightNum = 0;

        foreach (KeyValuePair<string, int> pair in choiceMap) {
            string accountId = pair.Key;
            int choice = pair.Value;
            if (choice == 0) {
                leftNum++;
            } else {
                rightNum++;
            }

            MoveIcon(accountId, choice == 0, fanFastMoveDuration);
        }

        if (!isSync) {
            return;
        }

        selectedPosition = (leftNum > rightNum) ? 0 : 1;

        StartCoroutine(OnDecisionMakingResultCoroutine(leftNum, rightNum, choiceMap, nextPlayerIds));
    }

    /// <summary>
    /// Shows the counts, waits for the fast icon moves, animates win and loss, shows the round
    /// result and, while rounds remain, announces and loads the next pair before handing back.
    /// </summary>
    private IEnumerator OnDecisionMakingResultCoroutine(int left, int right, Dictionary<string, int> choiceMap, List<string> nextPlayerIds)
    {
        _choiceAnswerObj.Hide();
        ShowChoiceResult(left, right);

        ContestAvatarInfo winnerInfo = contestAvatarInfo[selectedPosition];
        ContestAvatarInfo loserInfo = contestAvatarInfo[1 - selectedPosition];
        CContestGameRoom.Member winner = accountIdPlayersMap[winnerInfo.accountId];
        CContestGameRoom.Member loser = accountIdPlayersMap[loserInfo.accountId];

        yield return new WaitForSeconds(fanFastMoveDuration + 0.1f);

        yield return AnimateWinLose(winnerInfo.AvatarIndex, loserInfo.AvatarIndex);

        yield return AppearTournamentInfo(true);
        yield return _contestTournamentDialog.ShowRoundResult(currentRound, winner, loser, true);
        yield return new WaitForSeconds(0.4f);

        // With roundNum 7, round 7 goes straight to the processor without loading a pair.
        if (currentRound < roundNum) {
            yield return _contestTournamentDialog.ShowRoundStart(currentRound + 1, accountIdPlayersMap[nextPlayerIds[0]], accountIdPlayersMap[nextPlayerIds[1]]);
            yield return LoadCurRoundAvatar(nextPlayerIds);
        }

        contestProcessor.OnGameRoomLoadDone();
    }

    /// <summary>
    /// Hides every created avatar whose account is not listed, or all of them for null; avatars are
    /// only deactivated.
    /// </summary>
    private void RemoveAvatarsExcept(List<string> accountIds)
    {
        foreach (KeyValuePair<string, ContestAvatarInfo> pair in contestAvatarInfoMap) {
            if (accountIds != null && accountIds.Contains(pair.Key)) {
                continue;
            }

            ContestAvatarInfo avatar = pair.Value;
            LayeredAvatar layeredAvatar = _avatarContext.GetAvatar(avatar.AvatarIndex);
            layeredAvatar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One list refilled on each call, so a caller holding it sees it change at the next call.
    /// </summary>
    List<string> currentMatchingPlayerIds = new List<string>();
    private List<string> GetCurrentMatchingPlayerIds()
    {
        currentMatchingPlayerIds.Clear();
        currentMatchingPlayerIds.Add(contestAvatarInfo[0].accountId);
        currentMatchingPlayerIds.Add(contestAvatarInfo[1].accountId);

        return currentMatchingPlayerIds;
    }

    /// <summary>
    /// Opens the vote until endDtm, resets the choice UI and starts each NPC icon after a random
    /// delay below the whole-second part of the time left less one: 10 s left gives up to 9 s.
    /// </summary>
    private void OnStartDecisionMaking(DateTime endDtm)
    {
        gameRoom.contestState = CContestGameRoom.ContestState.IngameDecisionMaking;

        roundEndDtm = endDtm;
        decisionMakingState = true;
        _choiceAnswerObj.Reset(0, false);

        float walkingRemainSecs = (float)(endDtm - Util.SyncUtcNow).Seconds - 1;
        
        foreach (KeyValuePair<string, int> pair in npcChoiceMap) {
            string playerAccountId = pair.Key;
            int choice = pair.Value;
            var randomStartTime = UnityEngine.Random.value * walkingRemainSecs;
            _playerIconManager.MovePlayer(playerAccountId, choice == 0, ContestPlayerIconManager.ICON_MOVE_DURATION, randomStartTime);
        }
    }

    /// <summary>
    /// Maps a list position to a shown rank: 1 and 2 stay, 3 and 4 become 3, anything else 5.
    /// </summary>
    private int GetContestRank(int rank)
    {
        if (rank <= 2) {
            return rank;
        }

        if (rank <= 4) {
            return 3;
        }

        return 5;
    }

    /// <summary>
    /// Ignored when unsynced or already ended, so the end runs once.
    /// </summary>
    private void OnEndStage(List<string> resultRankList, Dictionary<string, int> maxRanks)
    {
        if (!isSync || isRoomEnd) {
            return;
        }

        gameRoom.contestState = CContestGameRoom.ContestState.EndStage;
        StartCoroutine(OnEndStageCoroutine(resultRankList, maxRanks, true));
    }

    /// <summary>
    /// Ends the stage: pause hooks go and isRoomEnd is set first. Ranks come from list order
    /// through GetContestRank; the winner's name, own rank and rewards are shown, the dialog closes
    /// and the ceremony starts. Resync passes waitSome false.
    /// </summary>
    private IEnumerator OnEndStageCoroutine(List<string> resultRankList, Dictionary<string, int> maxRanks, bool waitSome)
    {
        contestProcessor.UnregisterPauseResumeCallbacks();
        isRoomEnd = true;
        HideChoiceResult();

        if (waitSome) {
            yield return new WaitForSeconds(1f);
        }

        // The first id in the list is the overall winner.
        finalWinPlayerId = resultRankList[0];
        finalWinAvatar = _avatarContext.GetAvatar(contestAvatarInfoMap[finalWinPlayerId].AvatarIndex);

        _choiceAnswerObj.Hide();
        TurnOffAllDeemer ();

        string rank1PlayerName = string.Empty;

        for (int i = 0; i < resultRankList.Count; i++) {
            string playerAccountId = resultRankList[i];
            int contestRank = GetContestRank(i + 1);
            if (contestRank == 1) {
                CContestGameRoom.Member player = accountIdPlayersMap[playerAccountId];
                rank1PlayerName = string.Format(ST.Get("formatAccountCharacterName"), player.name, player.ownerName);
            }

            if (playerAccountId == GameData.Account.id) {
                myStageRank = contestRank;
            }

            _playerIconManager.SetRankText(playerAccountId, contestRank);
        }

        contestProcessor.UpdateMaxRank(myStageRank);

        _myMaxRankText.text = string.Format(ST.Get("format_rank"), myStageRank);
        _myMaxRankNameText.text = string.Format(ST.Get("formatAccountCharacterName"), GameData.Character.name, GameData.Account.name);

        _rank1PlayerName.text = rank1PlayerName;

        _areaUserNameDouble.SetActive(false);
        _areaUserNameSingle.SetActive(true);

        _rewardList.Clear();

        // Rewards are indexed by rank less one, so rank 3 reads entry 2; a rank above finalUserCnt
        // shows the no-rewards text.
        if (myStageRank <= Def.contestDefinition.finalUserCnt) {
            List<CReward> rewards = Def.contestDefinition.rewards[ContestGameData.instance.Proto.ingameRew][myStageRank-1];
            for (int i = 0; i < rewards.Count; i++) {
                _rewardList.Add(new RewardListItemContext.DataPrototype(rewards[i]
                    , false
                    , RewardFromType.Contest));
            }
            stageRewards = rewards;
            _textNoRewards.gameObject.SetActive(false);
        } else {
            _textNoRewards.gameObject.SetActive(true);
        }

        _dimmer.Hide();
        _dimmerSimple.Hide();
        yield return _contestTournamentDialog.Disappear();
        _contestTournamentDialog.Dispose();
        _contestFinishBtn.gameObject.SetActive(true);

        StartCoroutine(PlayWinCeremony(finalWinPlayerId));
    }

    /// <summary>
    /// Walks the single winner in from x 0, z -7 and stops it with the WaitUntilPose formula for
    /// its gender only; InitRound still fills the two slot names.
    /// </summary>
    private IEnumerator PlayWinCeremony(string finalWinPlayerId)
    {
        InitRound();
        PlayCameraWork();

        LayeredAvatar avatar = _avatarContext.GetAvatar(contestAvatarInfoMap[finalWinPlayerId].AvatarIndex);
        EmotionAnimationController ec = avatar.EmotionAnimationController;
        avatar.gameObject.SetActive(true);
		
        _multicamAnim.forGender = avatar.gender;
        _multicamAnim.targets.Clear();
        _multicamAnim.targets.Add(avatar.transform);
			
        ec.Play("walk", applyFacialTransition: true);
        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }

        avatarWalking = true;

        avatar.transform.localPosition = new Vector3(0, 0.02f, -7);
        avatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
        avatar.SetFacialExpression("default");
        avatar.Apply();

        _areaParticle.SetActive(true);

        RemoveAvatarsExcept(new List<string>() { finalWinPlayerId });

        float stopSpeed = Def.animDefinition.walkSpeed[stageDirectingByGender[avatar.gender].walkingAni].stop;
        float duration = animInfoMapByGender[avatar.gender]["stop"].clips[0].length;
        float needStopDistOffset = Def.animDefinition.walkSpeed[stageDirectingByGender[avatar.gender].walkingAni].fsDistOffset;
        float needStopDist = stopSpeed * duration + needStopDistOffset;

        while (true) {
            if (avatar.transform.localPosition.z > -needStopDist) {
                DoProcessCEvent("[3, 10, 11]");
                StartCoroutine(_DoProcessSetPoseMainAvatar());
                break;
            }
            yield return 0;
        }
        yield return 0;
    }

    // called by inspector
    public void OnClickContestFinish()
    {
        // 화면 하단 Back 버튼 활성화
        UI.instance.UIBackEnd.SetActive(true);

        // Switches to the result view: hides stage UI, opens the popup, refreshes boast and share
        // buttons once it is shown, shows the own avatar and applies rewards.
        _contestFinishBtn.gameObject.SetActive(false);
        _areaUserNameDouble.SetActive(false);
        _areaUserNameSingle.SetActive(false);
        _areaParticle.SetActive(false);
        _areaChat.SetActive(false);
        _playersObj.SetActive(false);

        _contestResultPopup.Show(null, () => {
            RefreshFamilyBoastBtn();
            RefreshSNSShareUI();
        });

        // Start Avatar Animation
        StartResultAvatarAnim();

        // stageRewards is filled only when the own rank had rewards.
        StartCoroutine(ApplyRewards(stageRewards));
    }

    /// <summary>
    /// Boast is enabled only with no tutorial, a joined family, rank 1 and a free send slot. If
    /// only the slot is missing, a countdown runs until it reopens; otherwise a hint asks to join a
    /// family or reach first.
    /// </summary>
    public void RefreshFamilyBoastBtn()
    {
        _boastBtnNeedJoinFamily.SetActive(false);
        _boastBtnFamilyRemainTimeObj.SetActive(false);
        _boastBtnFamilyReward.SetActive(false);
        _boastBtnNeedFirstGrade.SetActive(false);

        var isReSendSlotActivated = FamilyManager.IsEnableFamilyBoastSend(BoastType.contest);
        var isJoinFamily = FamilyManager.IsJoinFamily();

        _boastBtnFamily.interactable = TutorialManager.Instance.CurrentRunningTutorial == null
            && isJoinFamily
            && myStageRank == 1
            && isReSendSlotActivated;

        _boastBtnFamilyReward.SetActive(_boastBtnFamily.interactable);
        _boastFamilyCurrency.currency = (Currency)Enum.Parse(typeof(Currency), Def.familyDefinition.boastReward[BoastType.contest].type.ToString());

        _boastBtnFamilyRewardAmt.text = Def.familyDefinition.boastReward[BoastType.contest].GetDisplayAmount(false, RewardFromType.FamilyBoast).ToString() + " " + ST.Get("obtainable");

        if (TutorialManager.Instance.CurrentRunningTutorial == null
            && isJoinFamily
            && myStageRank == 1
            && !isReSendSlotActivated) {
            _boastBtnFamilyRemainTimeObj.SetActive(true);

            _boastBtnFamilyRemainTime.Init(FamilyManager.GetFamilyBoastReSendTime(BoastType.contest),
                    (span, t) => { t.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(span, string.Empty)); },
                    (t) => {
                        _boastBtnFamily.interactable = true;
                        _boastBtnFamilyRemainTimeObj.SetActive(false);
                        _boastBtnFamilyReward.SetActive(true);
                    },
                    forceToCycleEveryFrames: true);

            _boastBtnFamilyReward.SetActive(false);
        } else {
            _boastBtnFamilyRemainTimeObj.SetActive(false);
            if (TutorialManager.Instance.CurrentRunningTutorial == null) {
                if (isJoinFamily == false) {
                    _boastBtnNeedJoinFamily.SetActive(true);
                } else if (myStageRank != 1) {
                    _boastBtnNeedFirstGrade.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// After 0.5 s, applies each reward with a level bonus on its amount and animates it from the
    /// matching row, in the order the list was filled, 0.5 s apart, then sends a mission update.
    /// </summary>
    private IEnumerator ApplyRewards(List<CReward> rewards)
    {
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < rewards.Count; i++) {
            CReward r = rewards[i].Clone();
            r.param[0] = r.GetLevBrandnewBonusAppliedAmount(RewardType.ctMoney, r.GetPureAmount(), RewardFromType.Contest);
            CReward.ApplyReward(r, RewardFromType.Contest);
            RewardListItemContext.DataPrototype data = (RewardListItemContext.DataPrototype)_rewardList[i];
            UI.instance.effectCanvas.StartAnimation(r, data.rewardTransform.gameObject);
            yield return new WaitForSeconds(0.5f);
        }

        new Packet.MissionUpdate().Send();
    }

    /// <summary>
    /// Sends the own boast: gender, own avatar costumes, the stage's stat and NPC animation ids,
    /// and an empty celebrate list. Input stays blocked until the reply, which shows the reward and
    /// then opens FamilyPanel, refreshing family info first if still joined.
    /// </summary>
    public void OnClickBoastFamily()
    {
        var cFamilyBoastElement = new CFamilyBoastElement();
        cFamilyBoastElement.type = BoastType.contest;
        cFamilyBoastElement.cGender = GameData.Character.gender;
        var avatar = _avatarContext.GetAvatar(contestAvatarInfoMap[GameData.Account.id].AvatarIndex);
        cFamilyBoastElement.cCostumes = avatar.GetCostumeList();

        CTasteCatchDefinition tasteCatchDef = Def.GetTasteCatchDefinition(GameData.Character.gender.ToString());
        stageProto = tasteCatchDef.tasteCatchs[ContestGameData.instance.GameRoom.detailInfos[GameData.Character.gender].tasteCatch];

        CostumeStatType statType = stageProto.statScore[0];
        cFamilyBoastElement.cStat = statType;

        TasteCatchStagePrototype tc = tasteCatchDef.tasteCatchs[ContestGameData.instance.GameRoom.detailInfos[GameData.Character.gender].tasteCatch];
        cFamilyBoastElement.cNpcAnis = tc.npcAnis;

        cFamilyBoastElement.celebrateIds = new List<string>();

        var boastContentJson = JsonMapper.Serialize(cFamilyBoastElement);
        UI.BlockInput();

        new Packet.FamilySendBoast (GameData.Account.fId, BoastType.contest, boastContentJson).Send(d => { 
            UI.UnblockInput();
            UI.Appear<SimpleRewardGetPanel>(p => { p.Init(new List<CReward> { d.reward }, RewardFromType.FamilyBoast); }, _ => {
                if (FamilyManager.IsJoinFamily())
                {
                    new Packet.FamilyInfoGet(GameData.Account.fId).Send(d2 => {
                        FamilyManager.SetMyFamilyInfo(d2.family, d2.memberMap);
                        UI.Appear<FamilyPanel>();
                    });
                }
                else
                {
                    UI.Appear<FamilyPanel>();
                }
            });
            _boastBtnFamily.interactable = false;
            RefreshFamilyBoastBtn();
        });
    }

    /// <summary>
    /// Result view: ends walking, marks the finish click, swaps the camera rig for the back camera
    /// (fov 30, depth clear), keeps only the own avatar and plays happy for rank 3 or better,
    /// otherwise sad.
    /// </summary>
    private void StartResultAvatarAnim()
    {
        avatarWalking = false;
        isFinishBtnClicked = true;

        _multicamAnim.gameObject.SetActive(false);
        _backCamera.transform.localPosition = new Vector3(0f, 0.8f, 2.6f);
        _backCamera.fieldOfView = 30;
        _backCamera.clearFlags = CameraClearFlags.Depth;

        RemoveAvatarsExcept(new List<string>() { GameData.Account.id });
        LayeredAvatar avatar = _avatarContext.GetAvatar(contestAvatarInfoMap[GameData.Account.id].AvatarIndex);
        avatar.gameObject.SetActive(true);
        avatar.transform.localPosition = new Vector3(0, 0, avatar.gender == Gender.w ? -0.4f : 0f);

        EmotionAnimationController ec = avatar.EmotionAnimationController;
        if (myStageRank <= 3) {
            ec.Play("resultHappy0", 0.01f);
        } else {
            ec.Play("resultSad0", 0.01f);
        }
        if (MonoSingleton<GlobalPhysicManager>.instance) {
            MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(0.5f, 0.1f, 0.9f);
        }
    }

    public void OnClickRewardPopupOk()
    {
        contestProcessor.OnClickRewardPopupFinish();
    }
    #endregion Events

    /// <summary>
    /// Returns both animators to "idel", hides the dialog and stops every coroutine on the panel,
    /// round flows included.
    /// </summary>
    private void StopCutscene()
    {
        _multicamAnim.PlayAnim("idel");
        _bgAnimator.Play("idel");
        if (_contestTournamentDialog.isActiveAndEnabled) {
            _contestTournamentDialog.StopAllAnimations();
        }
        _contestTournamentDialog.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// Pause: unsynced, vote closed, server told, listeners dropped, waiting overlay shown,
    /// cutscenes stopped; OnGameRoomResume undoes it through a resync.
    /// </summary>
    public void OnGameRoomPause()
    {
        isSync = false;
        decisionMakingState = false;

        new Tcp.CGameRoomPause().Send();
        UnregisterServerListener();
        roundEndDtm = null;

        SetSyncWaitingDeemer(true);

        avatarWalking = false;
        avatarStopping = false;

        StopCutscene ();
    }

    public void OnGameRoomResume()
    {
        RegisterServerListener();
        StartCoroutine(WaitSometimeForSync());
    }

    /// <summary>
    /// Waits until the sync clock passes the delay or the connection drops; on a drop no resync is
    /// asked for here, while OnTcpServerReconnected requests it directly.
    /// </summary>
    private IEnumerator WaitSometimeForSync()
    {
        var isDisconnected = false;
        var delayMs = TIME_MS_FOR_SYNC_INTERVAL;
        var until = Util.SyncUtcNow.AddMilliseconds(delayMs);
        while (true) {
            if (TcpServer.conn.IsDiconnected()) {
                isDisconnected = true;
            }
            if (Util.SyncUtcNow > until || isDisconnected) {
                break;
            }
            yield return null;
        }

        // return early if disconnected
        if (isDisconnected) {
            yield break;
        }

        GetGameRoomInfoAndProcessForSync();
    }

    /// <summary>
    /// Asks the server for room state. While waiting it applies the room and resyncs; if loading is
    /// unfinished it resumes batches, leaves an ended room or starts loading; once loaded it runs
    /// the end flow, or stays unsynced until nextSyncDtm. Errors leave.
    /// </summary>
    private void GetGameRoomInfoAndProcessForSync()
    {
        new Tcp.CGameRoomResume().Send(r => {
            if (r.roomState.gameRoom.contestState == CContestGameRoom.ContestState.Waiting) {
                // Resume by join while waiting
                OnUpdateGameRoom(r.roomState.gameRoom);
                isSync = true;
                SetSyncWaitingDeemer(false);
            } else {
                _areaStartWaitingRect.Hide();

                if (!allAvatarLoadingDone) {
                    if (avatarLoading) {
                        // An odd index steps back one, so 3 becomes 2 and the next batch starts at
                        // holder 3.
                        LoadAvatarsPartially(loadedAvatarIndex % 2 == 1 ? loadedAvatarIndex -1 : loadedAvatarIndex, batchAvatarLoadCnt,
                            willBeLoadedAvatarHolder
                        );
                    } else {

                        if (r.roomState.gameRoom.contestState == CContestGameRoom.ContestState.EndStage) {

                            ShowMessageBoxOnError("ContestLeaveDueToAlreadyEnded", () => {
                                LeaveRoom(true, false);
                            });

                        } else {
                            OnUpdateGameRoom(r.roomState.gameRoom);
                            SetSyncWaitingDeemer(false);
                            StartLoadAllAvatar();
                        }
                    }
                } else {
                    if (r.roomState.gameRoom.contestState == CContestGameRoom.ContestState.EndStage) {
                        isSync = true;
                        StartCoroutine(OnGameRoomEndSyncCoroutine(r.roomState));
                    } else {
                        isSync = false;
                        SetSyncWaitingDeemer(true);
                        roundEndDtm = r.nextSyncDtm;
                    }
                }
            }
        }, (ec, em) => {
            ShowMessageBoxOnError(ec.ToString(), () => {
                LeaveRoom(true, false);
            });
            return true;
        });
    }

    private void OnGameRoomSync(GameRoomStatePrototype roomState) 
    {
        StartCoroutine(OnGameRoomSyncCoroutine(roomState, true));
    }

    /// <summary>
    /// Rebuilds from a snapshot: round and dialog state, then either the next pair with its round
    /// start or the last result, from the stage end ranks when present. isSync is set only at the
    /// end, so events are ignored until then.
    /// </summary>
    private IEnumerator OnGameRoomSyncCoroutine(GameRoomStatePrototype roomState, bool sendLoadDonePacket)
    {
        OnUpdateGameRoom(roomState.gameRoom);
        currentRound = roomState.gameRoom.currentRound;

        List<string> currentMatchPlayer = roomState.currentMatchPlayer;

        _contestTournamentDialog.ConstructState(roomState.tournamentInfo.Value);

        if (currentRound < roundNum) {
            SetSyncWaitingDeemerLoadingState();
            yield return LoadCurRoundAvatar(currentMatchPlayer);

            _dimmer.ShowImmediate();
            TurnOffAllDeemer();

            yield return AppearTournamentInfo(true);
            yield return _contestTournamentDialog.ShowRoundStart(currentRound + 1,
                accountIdPlayersMap[currentMatchPlayer[0]], accountIdPlayersMap[currentMatchPlayer[1]]);
        } else {

            _dimmer.ShowImmediate();
            TurnOffAllDeemer();

            yield return AppearTournamentInfo(true);

            CContestGameRoom.Member winner;
            CContestGameRoom.Member loser;
            if (roomState.stageEndInfo != null) {
                winner = accountIdPlayersMap[roomState.stageEndInfo.resultRankList[0]];
                loser = accountIdPlayersMap[roomState.stageEndInfo.resultRankList[1]];
            } else {
                winner = accountIdPlayersMap[currentMatchPlayer[0]];
                loser = accountIdPlayersMap[currentMatchPlayer[1]];
            }

            yield return _contestTournamentDialog.ShowRoundResult(currentRound+1, winner, loser, true);
        }
        if (sendLoadDonePacket) {
            contestProcessor.OnGameRoomLoadDone();
        }
        isSync = true;
    }

    /// <summary>
    /// End-stage resume: rebuild without notifying the processor, then run the end without the
    /// one-second wait.
    /// </summary>
    private IEnumerator OnGameRoomEndSyncCoroutine(GameRoomStatePrototype roomState) 
    {
        yield return OnGameRoomSyncCoroutine(roomState, false);
        yield return OnEndStageCoroutine(roomState.stageEndInfo.resultRankList, roomState.stageEndInfo.maxRanks, false);
    }

    /// <summary>
    /// The payload is a JSON object: "cr" switches camera with a one-in-two chance, "c" always
    /// does, "setPose" starts the pose coroutine; other keys are ignored.
    /// </summary>
    private void OnMultiCamAnimEventActivate(string param)
    {
        Dictionary <string, string> eventData = JsonMapper.Deserialize<Dictionary<string, string>>(param);

        foreach (KeyValuePair<string, string> pair in eventData) {
            switch (pair.Key) {
                case "cr" :  // random camera setting
                    if (UnityEngine.Random.Range(0, 2) % 2 == 0) {
                        DoProcessCEvent (pair.Value);
                    }
                    break;
                case "c" :  // camera setting
                    DoProcessCEvent (pair.Value);
                    break;
                case "setPose" :  // set pose
                    StartCoroutine (_DoProcessSetPoseMainAvatar ());
                    break;
            }
        }
    }

    /// <summary>
    /// Parses a list of camera numbers. With more than one, the current camera's number, read from
    /// its parent name after six characters, is removed so the shot changes. The pick is formatted
    /// as "Camera" plus three digits (7 gives "Camera007"), then eyes and z are set.
    /// </summary>
    private void DoProcessCEvent(string param)
    {
        List<int> possibleCams = JsonMapper.Deserialize<List<int>>(param);

        Camera curCamera = _multicamAnim.GetCurCamera();
        if (curCamera != null && possibleCams.Count > 1) {
            var curCamName = int.Parse(curCamera.transform.parent.name.Substring(6));
            possibleCams.Remove(curCamName);
        }

        _multicamAnim.SetActiveCamearaByName(string.Format("Camera{0:000}", possibleCams.GetRandom()));
        _avatarContext.avatarCamera = _multicamAnim.GetCurCamera();
        LayeredAvatar leftAvatar = _avatarContext.GetAvatar(GetAvatarIndex(true));
        LayeredAvatar rightAvatar = _avatarContext.GetAvatar(GetAvatarIndex(false));
        leftAvatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
        rightAvatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);

        SetAvatarZPosIdentical(leftAvatar, rightAvatar);
    }

    /// <summary>
    /// Both take the left avatar's z so they stand level; x is 0 after the room ends and the slot x
    /// before.
    /// </summary>
    private void SetAvatarZPosIdentical(LayeredAvatar leftAvatar, LayeredAvatar rightAvatar)
    {
        leftAvatar.transform.localPosition = new Vector3(isRoomEnd ? 0 : avatarFinalPosList[0].x, avatarFinalPosList[0].y, leftAvatar.transform.localPosition.z);
        rightAvatar.transform.localPosition = new Vector3(isRoomEnd ? 0 : avatarFinalPosList[1].x, avatarFinalPosList[1].y, leftAvatar.transform.localPosition.z);
    }

    private void OnRecvEmotion(string accountId, string name)
    {
        // Emotions from the own account are skipped; counted ones go into the leave log.
        if (accountId == GameData.Account.id) {  // 자기 자신이 보낸 메시지
            return;
        }

        if (!accountIdInitCompMap.ContainsKey(accountId) || !accountIdInitCompMap[accountId])
            return;

        _playerIconManager.ShowEmotion(accountId, name);
        totalEmotionCnt++;
    }

    private void OnRecvChat(string accountId, string msg)
    {
        // Chats from the own account are skipped; counted ones go into the leave log.
        if (accountId == GameData.Account.id) {  // 자기 자신이 보낸 메시지
            return;
        }

        if (!accountIdInitCompMap.ContainsKey(accountId) || !accountIdInitCompMap[accountId])
            return;

        _playerIconManager.Chat(accountId, msg);
        totalChatCnt++;
    }

    private void ShowEmotionArea(bool isShow)
    {
        isEmotionAreaShow = isShow;
        _areaEmotion.SetActive(isShow);
    }

    private void ShowPredefiniedChatArea(bool isShow)
    {
        isPredefinedChatAreaShow = isShow;
        _areaPredefinedChat.SetActive(isShow);
    }

    // delegate for player_icon_prefab.dynamic_stage.unity
    public void OnClickPlayerIconCallback(string accountId)
    {
        ShowEmotionArea(false);
        ShowPredefiniedChatArea(false);
    }

    // delegate for button from contest_main_hidebtn
    public void OnClickHideRect()
    {
        ShowEmotionArea(false);
        ShowPredefiniedChatArea(false);
    }

    // delegate for button from contest_main
    public void OnClickEmotionBtn()
    {
        // Opening one area always closes the other one first.
        ShowPredefiniedChatArea(false);

        isEmotionAreaShow = !isEmotionAreaShow;
        ShowEmotionArea(isEmotionAreaShow);
    }

    // delegate for button from contest_main
    public void OnClickPredefinedChatBtn()
    {
        ShowEmotionArea(false);

        isPredefinedChatAreaShow = !isPredefinedChatAreaShow;
        ShowPredefiniedChatArea(isPredefinedChatAreaShow);
    }

    // delegate for button from contest_thinking_and_show_emotions
    public void OnClickSendEmotion(string name)
    {
        _playerIconManager.ShowEmotion(GameData.Account.id, name);
        contestProcessor.OnEmotion(name);
        totalEmotionCnt++;
    }

    // delegate for button from contest_thinking_and_show_predefined_chats
    public void OnClickSendPredefinedChat(int num)
    {
        string predefinedChatKey = "predefinedChat" + num;
        SendChat(predefinedChatKey);
    }

    private void OnKickUser()
    {
        ShowMessageBoxOnError("ContestKickMessage", ()=> {
            LeaveRoom(true, false);
        });
    }

    private void SendChat(string msg)
    {
        // Empty input is ignored; the own bubble shows at once, the processor sends it and the
        // leave log counts it. Predefined chats send their key string.
        if (msg.IsNullOrEmpty()) {
            return;
        }

        _playerIconManager.Chat(GameData.Account.id, msg);
        contestProcessor.OnChat(msg);
        totalChatCnt++;
    }

    public void OnChatSubmitCallback()
    {
        // Whitespace-only input is ignored; the field is cleared only after a send.
        string msg = _podoInput.text.Trim();
        if (msg.IsNullOrEmpty()) {
            return;
        }

        SendChat(msg);
        _podoInput.text = string.Empty;
    }

    public void OnChatCancelInputCallback()
    {
        _podoInput.text = string.Empty;
    }

    public void OnTcpServerNewConnected()
    {
        // A new connection for the account ends this room with a message and a leave.
        ShowMessageBoxOnError("ContestLeaveDueToTcpNewConnect", () => {
            LeaveRoom(true, false);
        });
    }

    public void OnTcpServerReconnected()
    {
        GetGameRoomInfoAndProcessForSync();
    }

    /// <summary>
    /// Captures the result image first, then opens the share panel with it and shows the status bar
    /// when that closes.
    /// </summary>
    public void OnClickSNSShare () {
        StartCoroutine (TakeSreenShot (tex => {
            UI.Appear<SnSShareConfirmPanel>(
                p => { p.Init(tex, "kakaoMsgForContest1st", SNSShareDialog.ShareReason.Contest); },
                _ => { UI.ShowStatusBar(); }
            );
        }));
    }

    /// <summary>
    /// Stages the shot: shutter sound, no blinking, bottom and reward UI hidden, mission overlay
    /// hidden, camera and target moved to a fixed framing, global effects off; it then reads the
    /// _snsShareRect area and restores everything.
    /// </summary>
    public IEnumerator TakeSreenShot(Action<Texture2D> onFinish = null) {
        SoundManager.PlayOneShot("CameraShutter");
        LayeredAvatar myAvatar = _avatarContext.GetAvatar(contestAvatarInfoMap[GameData.Account.id].AvatarIndex);
        myAvatar.EyeBlink = false;
        _resultBackBottomObj.SetActive(false);
        _resultRewardObj.SetActive(false);
        OverlayIconManager.Instance.HideMissionComplete();

        Camera cam = _avatarContext.transform.Find("Camera").GetComponent<Camera>();
        var camPosOld = cam.transform.localPosition;
        cam.transform.localPosition = new Vector3(0f, 0.8f, 18.14f); // cut_4_2.anim
        var camFovOld = cam.fieldOfView;
        cam.fieldOfView = 8;
        var camTarget = cam.GetComponent<SimpleTargetCamera>().target;
        var camTargetOldPos = camTarget.localPosition;
        camTarget.localPosition = new Vector3(0f, 0.8f, -7.15f); // cut_4_2.anim.camTarget.localPosition
        var globalEffectManagerGo = UI.instance.GetComponentInChildren<GlobalEffectManager>().gameObject;
        globalEffectManagerGo.SetActive(false);

        // ReadPixels needs the frame fully rendered, so the capture waits for its end.
        yield return new WaitForEndOfFrame();

        Camera camera = Camera.main;

        Vector3[] corners = new Vector3[4];
        (_snsShareRect.transform as RectTransform).GetWorldCorners(corners);
        Vector3 leftBottomScreenPos = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
        Vector3 rightTopScreenPos = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);

        // Size in screen pixels from the bottom-left corner (0) to the top-right corner (2).
        int width = (int)(rightTopScreenPos.x - leftBottomScreenPos.x);
        int height = (int)(rightTopScreenPos.y - leftBottomScreenPos.y);

        Texture2D tex = new Texture2D(width, height);
        tex.ReadPixels(new Rect(leftBottomScreenPos.x, leftBottomScreenPos.y, width, height), 0, 0);
        tex.Apply();

        myAvatar.EyeBlink = true;
        _resultBackBottomObj.SetActive(true);
        _resultRewardObj.SetActive(true);
        cam.transform.localPosition = camPosOld;
        cam.fieldOfView = camFovOld;
        camTarget.localPosition = camTargetOldPos;
        globalEffectManagerGo.SetActive(true);
        onFinish.CallIfNotNull(tex);
    }

    public void RefreshSNSShareUI() {
        // The reward row shows only when the share reward can be claimed; its amount and currency
        // icon come from the current reward.
        bool active = GameData.Account.IsKakaoShareRewardGettable();
        _snsShareRewardObj.SetActive(active);
        if (active) {
            CReward reward = Def.rewardDefinition.getCurrentRewardByKakaoShare().reward;
            _snsShareRewardCnt.text = reward.GetAmount().ToString();
            _snsShareCurrencyLoader.EnsureLoad();
            _snsShareCurrencyLoader.GetObject<UICurrencyIcon>().currency = (Currency) Enum.Parse(typeof(Currency), reward.type.ToString());
        }
    }

    private void OnSPingReceived()
    {
        checkSPingCounter = 0;
    }

    /// <summary>
    /// Counts checks since the last ping; with threshold 15 the 16th check without a ping ends the
    /// room, tears down and leaves after a message.
    /// </summary>
    public void CheckSPingCounter()
    {
        checkSPingCounter++;
        if (checkSPingCounter > checkSPingCounterThreashold) {
            isRoomEnd = true;
            Fini();
            UI.ShowMessageBoxST("LeaveContestDueToSPing", null, false, null, (b) => {
                LeaveRoom(true, false);
            });
        }
    }

    #region Tutorial Methods
    /// <summary>
    /// Tutorial: sets the count to 1, turns the delay off for 1.5 s, forces in the last member's
    /// icon even if a bot, shows 2, then turns the delay back on to freeze the countdown.
    /// </summary>
    public IEnumerator LoadFirstDummyPlayer()
    {
        incomingNum = 1;
        DelayGameStart = false;
        yield return new WaitForSeconds(1.5f);
        LoadPlayerIcon(players[players.Count - 1], true);

        _areaStartWaitingRect.SetCurrentUserCnt (++incomingNum);
        DelayGameStart = true;
    }

    public IEnumerator LoadRemainingDummyPlayers()
    {
        DelayGameStart = false;
        // ---- roomStartDtm ------ 
        // between delayTIme with max size is decided from this time.
        float timeLimit = (float) ((roomStartDtm.Value - Util.SyncUtcNow)
                           .TotalMilliseconds - 1 * 1000); // reserver 1 sec

        // Each of the first finalUserCnt - 1 players arrives after a random 500 ms up to the time
        // to start less one second: 10 s away gives 500 to 9000 ms; roomStartDtm must be set.
        for (int i = 0; i < Def.contestDefinition.finalUserCnt - 1; i ++) {
            float delayTIme =  UnityEngine.Random.Range (500, timeLimit);
            StartCoroutine (LoadEachDummyPlayer (i, delayTIme));
        }
        yield break;
    }

    private IEnumerator LoadEachDummyPlayer(int idx, float delayTime) {
        // The delay is in milliseconds and is converted to seconds here.
        yield return new WaitForSeconds(delayTime / 1000);
        LoadPlayerIcon(players[idx]);
        _areaStartWaitingRect.SetCurrentUserCnt (++incomingNum);
    }

    /// <summary>
    /// Leaves a frame later without logging, marked as finished.
    /// </summary>
    public IEnumerator TutorialEnd ()
    {
        yield return null;
        // do not need to log in tutorial
        LeaveRoom (false, true);
    }
    #endregion
}
