/*
 * Base behaviour for UI panels. The UI calls the Appear, Disappear, Cover, HideByCover,
 * UncoverStart/UncoverFinish and ActiveInBack methods, and each one sets _curState and calls a
 * virtual hook that subclasses override. The base hooks report every transition to TutorialManager
 * and start or stop a periodic refresh timer. Opaque full-screen panels share one static
 * background object, reused while its name matches the panel's _bgName. Awake also instantiates
 * serialized sub-panel prefabs and stores each one in this panel's first field of the same type.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class PanelContext : MonoBehaviour
{
    /// <summary>
    /// Static, so one background instance is shared by every panel. Its GameObject name is compared
    /// with _bgName to decide whether it can be reused.
    /// </summary>
    protected static GameObject     _bg = null;
    protected static GameObject     _bg_effect;

    [SerializeField]
    protected string                _bgName;

    protected bool                  _hasDimmer;
    /// <summary>
    /// InitBackground works only for panels where this is true; ModalPanel turns it off in its
    /// constructor.
    /// </summary>
    protected bool                  _opaqueFullscreen   = true;
    public    bool                  _useLoadingCover    = true;
    protected bool                  _showStatusBar      = true;
    protected int                   _canvasDepth;
    [SerializeField]
    private SubPanelContext[]       subPanels;
    [SerializeField]
    public bool                     _ignoreBeingCurrentPanel = false;// default false, back button interacting with this panel will be blocked if set ture 

    /// <summary>
    /// Starts as Appearing, and Appear sets it to Appearing again after OnAppearStart.
    /// </summary>
    private PanelState              _curState = PanelState.Appearing;

    private RemainTimeCounter       remainTimeCounter;

    private    Action               afterDisappearFinishCallback;

    public bool OpaqueFullscreen
    {
        get { return this._opaqueFullscreen; }
    }

    public bool UseLoadingCover
    {
        get { return this._useLoadingCover; }
    }

    public bool ShowStatusBar
    {
        get { return this._showStatusBar; }
    }

    public bool HasDimmer
    {
        get { return this._hasDimmer; }
    }

    public PanelState state
    {
        get { return this._curState; }
    }

    public virtual string GetPanelSpecificInfo()
    {
        return null;
    }

    public virtual void OnClickDimmer()
    {
        UI.DoHardwareBack();
    }
    public virtual bool OnHardwareBack(Action action = null)
    {
        // Every branch returns true. While the overlay manager blocks the back button, nothing
        // else happens.
        if (OverlayIconManager.Instance.BlockBackBtn)
        {
            return true;
        }
        // A supplied action replaces the default behaviour of asking the UI to make this panel
        // disappear.
        if (action != null)
        {
            action.CallIfNotNull();
        }
        else
        {
            UI.Disappear(this, null, true);
        }
        return true;
    }

    protected virtual void UpdateUIPeriodically()
    { }

    protected void InitUpdateUITimer()
    {
        if (!MonoSingleton<Session>.instance.isLoggedIn) // can have NPEs in update timer
        {
            return;
        }

        // The counter component is added only once, so the re-arming callback below keeps reusing
        // the same RemainTimeCounter.
        if (this.remainTimeCounter == null)
        {
            this.remainTimeCounter = gameObject.AddComponent<RemainTimeCounter>();
        }

        // The timer is aimed at the earlier of the two DateTimes returned for hour 0 and for the
        // configured daily init hour.
        DateTime time0 = Util.GetNextDtmFromFixedHour(0);
        DateTime time1 = Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour);
        DateTime earliest = time0 < time1 ? time0 : time1;
        this.remainTimeCounter.Init(earliest,
            remainTimeText: null, // no remainTimeText to display
            updateCallback: (_) =>
                {
                    // Each firing refreshes the UI and arms the timer for the next boundary, but
                    // only while the panel is active and enabled.
                    if (this.isActiveAndEnabled) // not disabled but active for proper behavior
                    {
                        this.UpdateUIPeriodically();
                        this.InitUpdateUITimer(); // recursive update
                    }
                }
        );
    }

    protected void StopUpdateUITimer()
    {
        // Called from the disappear, cover (without keepActivity), hide-by-cover and
        // uncover-with-modal hooks; OnAppearStart and OnUncoverStart start the timer again.
        if (this.remainTimeCounter != null)
        {
            this.remainTimeCounter.SetDisable();
        }
    }
        
    protected virtual IEnumerator InitLazyLoad(bool appearing)
    {
        yield break;
    }

    protected virtual void OnAppearStart()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.AppearStart);
        PhoneInterface.logProvider.LogPanelSelect(this);
        this.InitUpdateUITimer();
    }
    protected virtual void OnAppearFinish()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.AppearFinish);
    }
    protected virtual void OnDisappearStart()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.DisappearStart);
        OverlayIconManager.Instance.RemoveAllMarkersInPanel(this);
        this.StopUpdateUITimer();
    }
    protected virtual void OnDisappearFinish()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.DisappearFinish);

        // Message boxes skip the avatar cleanup below.
        if (this is MessageBoxPanel)
        {
            return;
        }

        // cleanup up cached avatars
        LayeredAvatar[] avatars = this.GetComponentsInChildren<LayeredAvatar>();
        if (avatars != null)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                // Every LayeredAvatar found under the panel is handed back to AvatarManager when
                // the panel finishes disappearing.
                MonoSingleton<AvatarManager>.instance.Unspawn(avatars[i], false);
            }
        }
    }

    protected virtual void OnCovered(bool keepActivity)
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.Covered);
        // When keepActivity is true, the markers and the refresh timer stay alive because the
        // panel keeps running behind the cover.
        if (!keepActivity)
        {
            OverlayIconManager.Instance.RemoveAllMarkersInPanel(this);
            this.StopUpdateUITimer();
        }
    }
    protected virtual void OnHideByCover()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.HideByCover);
        OverlayIconManager.Instance.RemoveAllMarkersInPanel(this);
        this.StopUpdateUITimer();
    }
    protected virtual void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverStart);
        this.InitUpdateUITimer();
    }
    protected virtual void OnUncoverFinish(bool fromOpaqueFullScreen)
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverFinish);
    }
    protected virtual void OnUncoverWithModal(PanelContext parentModalContext)
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverWithModal);
        this.StopUpdateUITimer();
    }

    protected virtual void OnActiveInBack()
    { }

    protected virtual IEnumerator OnLazyLoadDone()
    {
        yield break;
    }

    protected virtual void Awake()
    {
        // initialize with default depth determining value
        this._canvasDepth = this.DepthForPanelStack;

        // Only buttons that exist in children at Awake time get the click sound. Buttons inside
        // the sub-panels instantiated below are not included, because those instances are created
        // afterwards.
        Button[] allButtons = this.GetComponentsInChildren<Button>();
        foreach (var button in allButtons)
        {
            button.onClick.AddListener(this.PlayNormalBtnTouchSound);
        }

        // A null subPanels array is treated as empty.
        for (int i = 0; i< (this.subPanels == null ? 0 : this.subPanels.Length); i++)
        {
            SubPanelContext context = subPanels[i];
            var inst = Instantiate(context.gameObject);
            inst.transform.SetParent(this.transform, false);
            Type t = context.GetType();
            // The match is on the exact field type, and the loop stops at the first match. If no
            // field has that type, the instance is still parented here but no field refers to it.
            foreach (FieldInfo field in this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.FieldType == t)
                {
                    field.SetValue(this, inst.GetComponent(t));
                    break;
                }
            }
        }
    }

    protected void PlayNormalBtnTouchSound()
    {
        SoundManager.PlayOneShot("NormalBtnTouch");
    }

    public void Init(GameObject parent, Action afterDisappearFinish)
    {
        // The panel stays inactive after Init. Appear or UncoverStart activates it later.
        gameObject.SetActive(false);
        gameObject.transform.SetParent(parent.transform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localRotation = Quaternion.identity;

        // Stored here and run by Disappear or DisappearImmediately before the GameObject goes back
        // to the pool.
        this.afterDisappearFinishCallback = afterDisappearFinish;
    }

    // NOTE
    // Background Appear naturally follows content and Disappear on its own

    // Called by UI
    public IEnumerator Appear(Action beforeAppearStart)
    {
        // The measured time covers activation, hooks, background setup and both lazy-load
        // coroutines, and it is reported once the panel reaches Top.
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        this.gameObject.SetActive(true);
        if (this.HasDimmer)
        {
            // The dimmer is placed at the sibling index just below this panel.
            UI.instance.SetModalDeemer(this.transform.GetSiblingIndex() - 1);
        }
        // set depth again after activating since some behaviors kick in upon activation that mess up the apperance
        this._canvasDepth = this.DepthForPanelStack;

        beforeAppearStart.CallIfNotNull();

        OnAppearStart();
        this._curState = PanelState.Appearing;
        InitBackground();
        // These nested coroutines run in order, so OnAppearFinish and the Top state wait until
        // lazy loading is fully done.
        yield return InitLazyLoad(true);
        yield return OnLazyLoadDone();
        OnAppearFinish();
        this._curState = PanelState.Top;
        stopwatch.Stop();
        PhoneInterface.analyzerProvider.ChangeScreen(this);
        PhoneInterface.analyzerProvider.Timing("Panel","appear",stopwatch.ElapsedMilliseconds,GetType().Name);
    }

    // Called by UI
    public IEnumerator Disappear()
    {
        OnDisappearStart();
        this._curState = PanelState.Disappearing;
        // Waits one frame between the start and finish hooks, and waits again after unspawning.
        yield return 0;
        OnDisappearFinish();
        this._curState = PanelState.Undefined;
        // The callback runs before the GameObject is returned to ObjectPool.
        this.afterDisappearFinishCallback.CallIfNotNull();
        ObjectPool.Unspawn(this.gameObject);
        yield return 0;
    }

    public void DisappearImmediately()
    {
        // Runs the same sequence as Disappear without the frame waits.
        OnDisappearStart();
        this._curState = PanelState.Disappearing;
        OnDisappearFinish();
        this._curState = PanelState.Undefined;
        this.afterDisappearFinishCallback.CallIfNotNull();
        ObjectPool.Unspawn(this.gameObject);
    }

    // Called by UI
    public IEnumerator Cover(bool keepActivity)
    {
        OnCovered(keepActivity);
        // keepActivity chooses ActiveInBack, where the panel keeps running, or DeActiveInBack,
        // where OnCovered has stopped its timer.
        if (keepActivity)
        {
            this._curState = PanelState.ActiveInBack;
        }
        else
        {
            this._curState = PanelState.DeActiveInBack;
        }
        yield break;
    }

    public IEnumerator HideByCover()
    {
        OnHideByCover();
        this._curState = PanelState.DeActiveInBack;
        yield break;
    }

    // Called by UI
    public IEnumerator UncoverStart(bool alreadyActive)
    {
        // A panel that was not active has its background rebuilt before reactivation. The hook
        // then receives !alreadyActive as fromOpaqueFullScreen.
        if (!alreadyActive)
        {
            this.InitBackground();
            this.gameObject.SetActive(true);
        }
        OnUncoverStart(!alreadyActive);
        this._curState = PanelState.Uncovering;
        yield break;
    }

    public IEnumerator InitLazyLoadStart(bool appearing)
    {
        // Used by ActiveInBack with appearing set to false; it runs the same two lazy-load steps
        // that Appear runs inline.
        yield return this.InitLazyLoad(appearing);
        yield return this.OnLazyLoadDone();
    }

    // Called by UI
    public void UncoverFinish(bool fromOpaqueFullScreen)
    {
        OnUncoverFinish(fromOpaqueFullScreen);
        this._curState = PanelState.Top;
        PhoneInterface.analyzerProvider.ChangeScreen(this);
    }

    // called by PDCanvas only
    public void UncoverWithModal(PanelContext modalPanelContext)
    {
        OnUncoverWithModal(modalPanelContext);
    }

    // Called by UI
    public void ActiveInBack()
    {
        this.InitBackground();
        this.gameObject.SetActive(true);
        // Started as a separate coroutine, so OnActiveInBack and the state change happen before
        // lazy loading completes.
        this.StartCoroutine(InitLazyLoadStart(false));
        OnActiveInBack();
        this._curState = PanelState.ActiveInBack;
    }

    public bool IsActive()
    {
        return this.gameObject.activeInHierarchy;
    }

    public virtual void OnClickBack()
    {
        OnHardwareBack();
    }

    /**
     * check if PanelContext should  have zoom menuButton which zoom menuButton is set at the position depend on screen mode vertical/horizontal
     */
    public virtual bool IsLogicalMasterPanel()
    {
        return false;
    }

    /**
     * check if PanelContext is sub-element of MasterPanelContext, which has fixed button Set which defined in MasterPanel
     */
    public virtual bool IsLogicalSubPanel()
    {
        return false;
    }

    public virtual void InitBackground()
    {
        if (!OpaqueFullscreen)
            return;

        // different bg name between panels, but bg not reset
        if (_bg != null && _bg.name != this._bgName)
        {
            ObjectPool.Unspawn(_bg, true);
            _bg = null;
        }
        // use cached bg object while name perfectly match
        else if (_bg != null && _bg.name == this._bgName)
        {
            var avatarLighting = _bg.GetComponent<AvatarLighting>();
            if (avatarLighting != null)
            {
                avatarLighting.ResetAvatarArea(GetComponentInChildren<AvatarArea>());
            }
        }

        // Any background effect is released on every call by an opaque panel.
        if (_bg_effect != null)
        {
            ObjectPool.Unspawn(_bg_effect.gameObject, true);
            _bg_effect = null;
        }

        // A new background is loaded only when this panel names one and no matching one survived
        // above. If the asset cannot be loaded, _bg stays null.
        if (!this._bgName.IsNullOrEmpty() && _bg == null)
        {
            GameObject background = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, this._bgName, true);
            if (background != null)
            {
                _bg = ObjectPool.Spawn(background);
                _bg.name = this._bgName;
				var avatarLighting = _bg.GetComponent<AvatarLighting>();
				if (avatarLighting != null) {
					avatarLighting.Init (GetComponentInChildren<AvatarArea> ());
				}
                RenderUtil.ReapplyShaders(_bg);
                // The background is parented next to the back camera, keeping its local transform.
                Util.SetParentPreservingLocalTransform(_bg.transform, UI.instance.BackCamera.transform.parent);
            }
        }
    }

    public int CanvasDepth
    {
        get
        {
            return this._canvasDepth;
        }
    }

    public int DepthForPanelStack
    {
        get
        {
            Canvas canvas = this.GetComponent<Canvas>();

            // The sorting order counts only when the panel's Canvas overrides sorting; otherwise
            // every panel reports UI.DefaultSortingOrder. Appear reads it again after activation.
            if (canvas == null || !canvas.overrideSorting)
            {
                return UI.DefaultSortingOrder;
            }
            return canvas.sortingOrder;
        }
    }

    public virtual void Dispose()
    {
        // Clears RawImage textures so the panel stops referencing them.
        var rawImages = this.GetComponentsInChildren<RawImage>();
        if (!rawImages.IsNullOrEmpty())
        {
            for (int i = 0; i < rawImages.Length; ++i)
            {
                rawImages[i].texture = null; // memory leak is caused by not calling 'RenderTexture.Release()', this serve it's purpose
            }
        }
        // _bg is static, so disposing any panel destroys the shadows of the background shared with
        // other panels.
        if (_bg != null)
        {
            var avatarLighting = _bg.GetComponent<AvatarLighting>();
            if (avatarLighting != null)
            {
                avatarLighting.DestroyShadows();
            }
        }
    }
        
    void OnDestroy()
    {
        // Dispose runs automatically when Unity destroys the panel.
        this.Dispose();
    }
}
