/*
 * Hosts the messenger UI and switches between a friend list tab and a chat room talk view.
 * Lifecycle events and the back button are forwarded to one registered IMessengerEventHandler,
 * which must be registered before the panel appears. The current state is reported to
 * MessengerManager on appear and cleared on disappear, which lets the alarm popup decide whether
 * to show. Chat rooms open through _initChatRoomHandler, which Awake wires to the talk panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessengerPanel : PanelContext
{
    [SerializeField] public MessengerTabPanel _messengerTab;
    [SerializeField] public MessengerTalkPanel _messengerTalk;

    [SerializeField] private GameObject _areaTitle;
    [SerializeField] private Text _labelName;

    private Vector2 _titleInitPos;
    private StatusBar statusBar;

    private MessengerState _state;

    private IMessengerEventHandler _enabledHandler;

    /// <summary>
    /// Public so callers can swap how a chat room is opened; by default it initialises the talk
    /// panel.
    /// </summary>
    public Action<CFriend, string, Action> _initChatRoomHandler;

    public MessengerPanel()
    {
        _useLoadingCover = false;
        _showStatusBar = false;
    }

    public void RegisterMessengerEventHandler(IMessengerEventHandler handler)
    {
        _enabledHandler = handler;
    }

    protected override void Awake()
    {
        base.Awake();

        // The title's starting position is kept so keyboard offsets are always applied from it,
        // not stacked.
        _titleInitPos = _areaTitle.transform.localPosition;

        _initChatRoomHandler = (f, mrid, finishInitHandler) =>
        {
            _messengerTalk.Init(f, mrid, false, finishInitHandler);
        };
    }

    public override bool OnHardwareBack(Action action = null)
    {
        OnClickBackBtn();
        // Back presses are always consumed here; the inner handler decides what closing means.
        return true;
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    // 상단 X 버튼, 파인드 버튼이 넣어지는 위치에 버튼을 넣었을 경우 수동으로 호출해 줍니다.
    public void OnClickBtnMultiAction()
    {
    }

    public void SetTitle(string title)
    {
        this._labelName.text = title;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        _enabledHandler.OnAppearStart();

        // Reported again on appear finish; state changes inside the panel are not reported until
        // the next appearance.
        MessengerManager.SetMessengerPanelState(_state);
    }

    protected override void OnAppearFinish()
    {
        base.OnAppearFinish();
        _enabledHandler.OnAppearFinish();

        MessengerManager.SetMessengerPanelState(_state);
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        _enabledHandler.OnDisappearFinish();

        // Lets the alarm popup return to its default behaviour once the messenger is gone.
        MessengerManager.UnsetMessengerPanelState();
    }

    public void OnClickBackBtn()
    {
        _enabledHandler.OnClickBackInner();
    }

    public override void OnClickDimmer()
    {
        UI.Disappear(this, () => { }, true);
    }

    private void OnChangeMessengerState(MessengerState state)
    {
        _state = state;
        _messengerTab.gameObject.SetActive(_state == MessengerState.Tab);
        _messengerTalk.gameObject.SetActive(_state == MessengerState.Talk);
    }

    public void InitChatRoom(String friendId, string messengerRewardId = null, Action finishInitHandler = null)
    {
        GameData.GetFriendById(friendId, (f) =>
        {
            // Whatever the lookup returns, null included, is passed on.
            InitChatRoom(f, messengerRewardId, finishInitHandler);
        });
    }

    public void InitChatRoom(CFriend friend, string messengerRewardId = null, Action finishInitHandler = null)
    {
        // The current handler is told it disappeared before the talk view takes over;
        // OnDisappearChatRoom later sends it OnAppearStart.
        _enabledHandler.OnDisappearFinish();

        OnChangeMessengerState(MessengerState.Talk);

        if (_initChatRoomHandler != null)
        {
            _initChatRoomHandler(friend, messengerRewardId, finishInitHandler);
        }
    }

    public void OnDisappearChatRoom()
    {
        OnChangeMessengerState(MessengerState.Tab);
        _enabledHandler.OnAppearStart();
    }

    public void OnKeyboardStateChange(bool isKeyboardShowing, float keyboardHeight = 0)
    {
        if (!isKeyboardShowing)
        {
            // A stale height from a hidden keyboard would otherwise leave the panel shifted.
            keyboardHeight = 0;
        }

        // Passes the title's initial y and the negated keyboard height, so a taller keyboard gives
        // a larger negative offset.
        UIUtil.ModifyYLocalPos(gameObject, _titleInitPos.y, -keyboardHeight);
    }

    public void OnClickFriendRouletteBtn()
    {
        UI.Appear<RouletteGetPanel>();
    }

	public void OnClickTest()
	{
		// Builds and sends a test packet on each click.
		new Packet.TestPacket().Send ();
	}
}
