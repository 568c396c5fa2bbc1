/*
 * Keeps one UI root that owns a panel stack and gives the rest of the game static helpers for
 * showing, hiding and querying panels. Awake registers the first instance, removes panels already
 * placed under the root, adds a loading effect and a hidden dimmer, and creates the
 * PanelStackController that the static methods delegate to. Appear, Disappear and DisappearTo
 * start coroutines on the instance. These disable every raycaster under the root while the
 * controller animates, then re-enable them and run the caller's callbacks. The Disappear variants
 * also queue behind a static uiLock flag, with a two-second wait cap. Every static member reads
 * `instance`, so Awake must have run before any of them is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    /// <summary>
    /// Set only by the first UI to run Awake; a later UI component returns early and leaves this
    /// reference unchanged.
    /// </summary>
    public static UI instance = null;

    public GameObject UIBackEnd;

    public Camera BackCamera;

    public StatusBar statusBar;
    
    public EffectCanvas effectCanvas;

    public CanvasScaler canvasScaler;

    public MainScene mainScene;

    public Font _mainFont;

    /// <summary>
    /// Not serialized, so the inspector cannot set it; Awake fills it from the object pool.
    /// </summary>
    [System.NonSerialized]
    public UIDimmer modalDeemer;

    int defaultSortingOrder;

    public static int DefaultSortingOrder
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Each BlockInput call appends the array of raycasters it disabled, and a non-empty list is
    /// what IsInputBlocked reports. A single UnblockInput re-enables the raycasters from every
    /// stored array and clears the list, so it undoes all earlier BlockInput calls, not just the
    /// latest one.
    /// </summary>
    List<BaseRaycaster[]> blockedRaycasterArrays = new List<BaseRaycaster[]>();
    PanelStackController panelStackController;

    void Awake()
    {
        // A second UI returns here before creating its own controller, loading effect or dimmer.
        if(instance != null)
            return;

        instance = this;
        
        canvasScaler = GetComponent<CanvasScaler>();

        defaultSortingOrder = GetComponent<Canvas>().sortingOrder;
        
        panelStackController = new PanelStackController(gameObject);

        // Runs before anything is spawned, so the stack starts with no panel objects under the
        // root; the check skips the root because GetComponentsInChildren also returns components
        // on the object itself.
        ClearTemporallyEditingPanels();
        
        CreateLoadingEffObj();

        var dimmerObj = ObjectPool.Spawn("Prefab/UIComponent/UIDimmer");
        Util.SetParentNoPreservingLocalTransform(dimmerObj.transform, transform);
        // Index 1 is the resting position that UnsetModalDeemer restores, and the dimmer stays
        // inactive until SetModalDeemer is called.
        dimmerObj.transform.SetSiblingIndex(1);
        modalDeemer = dimmerObj.GetComponent<UIDimmer>();
        dimmerObj.SetActive(false);
    }

    /// <summary>
    /// Moves the dimmer to sibling index idx and shows it; uGUI draws later siblings on top, so the
    /// dimmer covers the children before idx and sits under those after it.
    /// </summary>
    public void SetModalDeemer(int idx)
    {
        modalDeemer.transform.SetSiblingIndex(idx);
        modalDeemer.gameObject.SetActive(true);
    }

    public void UnsetModalDeemer()
    {
        // The dimmer is hidden first, then returned to index 1 where Awake placed it.
        modalDeemer.gameObject.SetActive(false);
        modalDeemer.transform.SetSiblingIndex(1);
    }

    void Update()
    {
        CheckKey();
    }

    /// <summary>
    /// Back is handled only when a TutorialManager exists and no tutorial is running; if no
    /// TutorialManager is present, Escape is ignored.
    /// </summary>
    void CheckKey()
    {
		//NOTE: esc키는 핸드폰 상에서 back키와 동일
		if((Input.GetKeyDown(KeyCode.Escape))
		   && TutorialManager.Instance != null && TutorialManager.Instance.CurrentRunningTutorial == null)
		{
			_DoHardwareBack();
		}
    }

    void LogPanelStack()
    {
        panelStackController.Log();
    }

    /// <summary>
    /// A HashSet is used so a Graphic found both under the root and under UIBackEnd is listed once.
    /// </summary>
    void LogRaycastTargets()
    {
        var totalRaycastTargets = new HashSet<UnityEngine.UI.Graphic>();

        var graphics = GetComponentsInChildren<UnityEngine.UI.Graphic>();
        foreach (var graphic in graphics)
        {
            if (graphic.raycastTarget == true)
            {
                totalRaycastTargets.Add(graphic);
            }
        }

        if(UIBackEnd != null)
        {
            var backGraphics = UIBackEnd.GetComponentsInChildren<UnityEngine.UI.Graphic>();
            foreach (var graphic in backGraphics)
            {
                if (graphic.raycastTarget == true)
                {
                    totalRaycastTargets.Add(graphic);
                }
            }
        }

        var builder = new StringBuilder();
        foreach (var graphic in totalRaycastTargets)
        {
            builder.AppendLine(GetObjectFullHierarchyName(graphic.transform));
        }
    }

    /// <summary>
    /// Walks parent links up to the scene root, inserting each name at the front, then joins them
    /// with a leading slash per node; a Button under Panel under Canvas gives
    /// "/Canvas/Panel/Button".
    /// </summary>
    string GetObjectFullHierarchyName(Transform tr)
    {
        var path = new List<string>();
        while (tr != null)
        {
            path.Insert(0, tr.name);
            tr = tr.parent;
        }

        var builder = new StringBuilder();
        foreach (var node in path)
        {
            builder.Append("/");
            builder.Append(node);
        }
        return builder.ToString();
    }

    void ClearTemporallyEditingPanels()
    {
        foreach (var panel in GetComponentsInChildren<PanelContext>())
        {
            if (panel.gameObject != this.gameObject)
            {
                GameObject.Destroy(panel.gameObject);
            }
        }
    }

    /// <summary>
    /// The effect is loaded through Resources, not ObjectPool. SetParent keeps world position by
    /// default, so scale and local position are reset afterwards to fit the canvas.
    /// </summary>
    void CreateLoadingEffObj()
    {
        var eff = Instantiate(Resources.Load("Prefab/UIPanel/Loading_Eff", typeof(GameObject))) as GameObject;
        eff.transform.SetParent(transform);
        eff.transform.localScale = new Vector3(1, 1, 1);
        eff.transform.localPosition = new Vector3(0, 0, 0);
    }

    PanelContext[] _GetAllPanelContexts()
    {
        return GetComponentsInChildren<PanelContext>();
    }

    /// <summary>
    /// The prefab path is built from the type name, so the prefab must be named exactly like the
    /// class; for example, MessageBoxPanel resolves to "Prefab/UIPanel/MessageBoxPanel".
    /// </summary>
    public static GameObject SpawnPanelObject<T>() where T : PanelContext
    {
        return SpawnPanelObject(typeof(T).Name);
    }

    public static GameObject SpawnPanelObject(string panelName)
    {
        var newPanel = ObjectPool.Spawn("Prefab/UIPanel/" + panelName);
        return newPanel;
    }

    /// <summary>
    /// Only raycasters that exist and are active at call time are collected;
    /// GetComponentsInChildren skips inactive objects by default, and raycasters added later stay
    /// enabled.
    /// </summary>
    public static void BlockInput()
    {
        var raycasters = instance.GetComponentsInChildren<BaseRaycaster>();
        for(int i = 0; i < raycasters.Length; ++i)
        {
            raycasters[i].enabled = false;
        }
        instance.blockedRaycasterArrays.Add(raycasters);
    }

    public static void UnblockInput()
    {
        foreach(var raycasterArray in instance.blockedRaycasterArrays)
        {
            foreach(var raycaster in raycasterArray)
            {
                // Skips raycasters destroyed while input was blocked, since Unity's null
                // comparison is true for destroyed objects.
                if(raycaster == null)
                    continue;
                raycaster.enabled = true;
            }
        }
        instance.blockedRaycasterArrays.Clear();
    }

    public static bool IsInputBlocked()
    {
        return instance.blockedRaycasterArrays.Count > 0;
    }
    
    /// <summary>
    /// Button0 falls back to the localized OK label. onClose receives the panel's lastClickIdx
    /// after it has disappeared. The sound plays at once, before the panel shows, because Appear
    /// only starts a coroutine.
    /// </summary>
    public static void ShowMessageBox(string title, string content,
                                      string Button0 = null, System.Action Button0Callback = null,
                                      string Button1 = null, System.Action Button1Callback = null,
                                      string Button2 = null, System.Action Button2Callback = null,
                                      System.Action<int> onClose = null,
                                      bool use2DepthDisappearWhenOk = false)
    {
        Appear<MessageBoxPanel>((p) =>
        {
            p.Title = title;
            p.Content = content;
            p.Button0 = Button0 ?? ST.Get("buttonOK");
            p.Button1 = Button1;
            p.Button2 = Button2;
            p.Button0Callback = Button0Callback;
            p.Button1Callback = Button1Callback;
            p.Button2Callback = Button2Callback;
            p.use2DepthDisappearWhenOk = use2DepthDisappearWhenOk;
        },
        (p) =>
        {
            onClose.CallIfNotNull(p.lastClickIdx);
        }, null, true);
        
        SoundManager.PlayOneShot("AlertPopup");
    }

    /// <summary>
    /// The title and text keys are built by prefixing stKeyPostfix; for example, "Quit" reads
    /// "titleQuit" and "textQuit". A cancel button is added only when hasCancel is true, and
    /// onClose gets true only when index 0 (OK) was clicked.
    /// </summary>
    public static void ShowMessageBoxST(string stKeyPostfix,
                                        System.Action okCallback = null,
                                        bool hasCancel = false,
                                        System.Action cancelCallback = null,
                                        System.Action<bool> onClose = null,
                                        bool use2DepthDisappearWhenOk = false)
    {
        var title = ST.Get("title" + stKeyPostfix);
        var desc = ST.Get("text" + stKeyPostfix);

        ShowMessageBox(title,
                       desc,
                       ST.Get("buttonOK"),
                       okCallback,
                       hasCancel ? ST.Get("buttonCancel") : null,
                       cancelCallback,
                       null,
                       null,
                       (idx) =>
                       {
                           onClose.CallIfNotNull(idx == 0);
                       },
                       use2DepthDisappearWhenOk);
    }

    public static void DoHardwareBack()
    {
        instance._DoHardwareBack();
    }

	public static PanelContext[] GetAllPanelContexts()
	{
		return instance._GetAllPanelContexts();
	}

	/// <summary>
	/// Matches the exact runtime type, so a subclass of P is not returned. It searches active
	/// children of the root, not the panel stack.
	/// </summary>
	public static P GetPanelContextIfExists<P>() where P : PanelContext
	{
		var findingType = typeof(P);
		foreach (var panel in GetAllPanelContexts()) {
			if (panel.GetType() == findingType) {
				return panel as P;
			}
		}
		return null;
	}

	/// <summary>
	/// With enable and anim, the stamp scales from 4 down to 1 over 0.5 with an expo ease-in on the
	/// GlobalSingleton, then snaps to 1 and shakes the camera. In every other case the object is
	/// only toggled, and anim is ignored when disabling.
	/// </summary>
	public static void SetStamp(GameObject _stamp, bool enable, bool anim = false)
	{
		if (enable && anim) {
			var startScale = 4f;
			var endScale = 1f;
			_stamp.transform.localScale = new Vector2(startScale, startScale);

			NGUITools.SetActive(_stamp.gameObject, true);
			Util.RollUp(MonoSingleton<GlobalSingleton>.instance, 0.5f, startScale, endScale, (scale) =>
			{
				_stamp.transform.localScale = new Vector2(scale, scale);
			}, null, Util.ExpoEaseIn, ()=>
            {
                _stamp.transform.localScale = new Vector2(endScale, endScale);
                UIUtil.CamShake(0.3f);
            }, null, false);
		} else {
			NGUITools.SetActive(_stamp.gameObject, enable);
		}
	}

    public static PanelContext GetTopPanelContext()
    {
        return instance.panelStackController.GetTopPanelContext();
    }

    public static bool IsExistPanelInStack<T>() where T : PanelContext
    {
        return instance.panelStackController.IsExistPanelInStack<T>();
    }

    public static PanelContext GetPanelInStack<T>() where T : PanelContext
    {
        return instance.panelStackController.GetPanelInStack<T>();
    }

    public static void RemovePanelInStack<T>() where T : PanelContext
    {
        instance.panelStackController.RemovePanelInStack<T>();
    }

    public static void RemovePanelInStack(PanelContext panelContext)
    {
        instance.panelStackController.RemovePanelInStack(panelContext);
    }

    /// <summary>
    /// Returns null while the loading cover is active, so during loading no panel counts as
    /// current.
    /// </summary>
    public static PanelContext GetCurrentPanelContext()
    {
        return MonoSingleton<UILoadingEff>.instance.IsLoadingCoverAcitive() ? null : GetTopPanelContext();
    }

    public static List<PanelContext> GetAllPanelContextsInStack()
    {
        return instance.panelStackController.GetAllPanelContextsInStack();
    }

    /// <summary>
    /// The status bar is placed one sibling after the panel that wants it, so it draws above that
    /// panel; for example, a panel at index 5 puts the bar at index 6. An opaque fullscreen panel
    /// hides it. Any other top panel falls back to an active stack panel with ShowStatusBar, and if
    /// none is found the bar is hidden.
    /// </summary>
    public static void UpdateStatusBarState()
    {
        var panelContext = GetTopPanelContext();
        if (panelContext == null)
        {
            return;
        }
        
        if (panelContext.ShowStatusBar == true)
        {
            instance.statusBar.transform.SetSiblingIndex(panelContext.transform.GetSiblingIndex() + 1);
            instance.StartCoroutine(instance.statusBar.Appear());
        }
        else if (panelContext.OpaqueFullscreen == true)
        {
            instance.statusBar.gameObject.SetActive(false);
        }
        else // not opaque fullscreen
        {
            // 현재 패널이 상태바를 보이고 있는 패널의 하위에 있을 수도 있다.
            var parent = instance.panelStackController.FindPanelInStack(p => p.ShowStatusBar == true);
            if (parent != null && parent.IsActive() == true)
            {
                instance.statusBar.transform.SetSiblingIndex(parent.transform.GetSiblingIndex() + 1);
                instance.StartCoroutine(instance.statusBar.Appear());
            }
            else
            {
                instance.statusBar.gameObject.SetActive(false);
            }
        }
    }

    public static void ShowStatusBar()
    {
        instance.StartCoroutine(instance.statusBar.Appear());
    }

    public static void HideStatusBar()
    {
        instance.StartCoroutine(instance.statusBar.Disappear());
    }

    /// <summary>
    /// Returns immediately because the work runs as a coroutine on the instance; callers that need
    /// the panel must use the callbacks.
    /// </summary>
    public static void Appear<T>(System.Action<T> beforeAppearStart = null,
                                 System.Action<T> afterDisappearFinish = null,
                                 System.Action<T> afterAppearFinish = null,
                                 bool blockInput = true) where T : PanelContext
    {
        instance.StartCoroutine(_Appear<T>(beforeAppearStart,
                                           afterDisappearFinish,
                                           afterAppearFinish,
                                           blockInput));
    }

    public static void Appear(string className,
                              System.Action<PanelContext> beforeAppearStart = null,
                              System.Action<PanelContext> afterDisappearFinish = null,
                              System.Action<PanelContext> afterAppearFinish = null,
                              bool blockInput = true)
    {
        instance.StartCoroutine(_Appear(className,
                                        beforeAppearStart,
                                        afterDisappearFinish,
                                        afterAppearFinish,
                                        blockInput));
    }

    public static void Disappear(PanelContext panelContext,
                                 System.Action afterDisappearFinish = null,
                                 bool blockInput = true)
    {
        instance.StartCoroutine(_Disappear(panelContext,
                                           afterDisappearFinish,
                                           blockInput));
    }

    public static void Disappear<T>(System.Action afterDisappearFinish = null,
                                    bool blockInput = true) where T : PanelContext
    {
        instance.StartCoroutine(_Disappear<T>(afterDisappearFinish,
                                              blockInput));
    }

    public static void DisappearTo(PanelContext panelContext,
                                   System.Action<PanelContext> beforeNewPanelAppearStart = null,
                                   System.Action afterDisappearFinish = null,
                                   bool blockInput = true)
    {
        instance.StartCoroutine(_DisappearTo(panelContext,
                                             beforeNewPanelAppearStart,
                                             afterDisappearFinish,
                                             blockInput));
    }

    public static void DisappearTo<T>(System.Action<T> beforeNewPanelAppearStart = null,
                                      System.Action afterDisappearFinish = null,
                                      bool blockInput = true) where T : PanelContext
    {
        instance.StartCoroutine(_DisappearTo<T>(beforeNewPanelAppearStart,
                                                afterDisappearFinish,
                                                blockInput));
    }

    /// <summary>
    /// Shared only by the four Disappear coroutines; Appear ignores it. A waiter proceeds after two
    /// seconds of Time.time even while the lock is held, and then takes it itself. Time.time is
    /// scaled, so with timeScale at 0 the wait ends only when the lock is released.
    /// </summary>
    static bool uiLock = false;
    const float uiLockTimeOut = 2;

    /// <summary>
    /// appearedPanel is captured inside the beforeAppearStart wrapper, so afterAppearFinish gets
    /// the same panel, or null if the controller never invoked that wrapper. Input is unblocked
    /// before afterAppearFinish runs.
    /// </summary>
    static IEnumerator _Appear<T>(System.Action<T> beforeAppearStart = null,
                                  System.Action<T> afterDisappearFinish = null,
                                  System.Action<T> afterAppearFinish = null,
                                  bool blockInput = true) where T : PanelContext
    {
        MonoSingleton<Session>.instance.EnsureClientTimeCorrect();
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
        T appearedPanel = null;
        yield return instance.panelStackController.Appear<T>((p) => 
        {
            appearedPanel = p;
            beforeAppearStart.CallIfNotNull(p);
        }, afterDisappearFinish);

        if (blockInput == true)
        {
            UnblockInput();
        }
        
        afterAppearFinish.CallIfNotNull(appearedPanel);
    }

    /// <summary>
    /// Same sequence as the generic version, but the panel is chosen by the className string.
    /// </summary>
    static IEnumerator _Appear(string className,
                               System.Action<PanelContext> beforeAppearStart = null,
                               System.Action<PanelContext> afterDisappearFinish = null,
                               System.Action<PanelContext> afterAppearFinish = null,
                               bool blockInput = true)
    {
        MonoSingleton<Session>.instance.EnsureClientTimeCorrect();
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
        PanelContext appearedPanel = null;
        yield return instance.panelStackController.Appear(className,
                                                      (p) =>
                                                      {
                                                          appearedPanel = p;
                                                          beforeAppearStart.CallIfNotNull(p);
                                                      },
                                                      afterDisappearFinish);
        
        if (blockInput == true)
        {
            UnblockInput();
        }
        
        afterAppearFinish.CallIfNotNull(appearedPanel);
    }

    static IEnumerator _Disappear(PanelContext panelContext,
                                  System.Action afterDisappearFinish = null,
                                  bool blockInput = true)
    {
        var stTm = Time.time;
        // `yield return 0` waits one frame per check, so the lock is polled once per frame.
        while (uiLock && (stTm + uiLockTimeOut) > Time.time)
        {
            yield return 0;
        }
        uiLock = true;
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
		yield return instance.panelStackController.Disappear(panelContext);
        
        if (blockInput == true)
        {
            UnblockInput();
        }
        
        // The callback runs while uiLock is still set, so a Disappear started from inside it runs
        // until its first yield, waits a frame, and proceeds once this coroutine clears the lock.
        afterDisappearFinish.CallIfNotNull();

        uiLock = false;
    }

    static IEnumerator _Disappear<T>(System.Action afterDisappearFinish = null,
                                     bool blockInput = true) where T : PanelContext
    {
        var stTm = Time.time;
        while(uiLock && (stTm + uiLockTimeOut) > Time.time)
        {
            yield return 0;
        }
        uiLock = true;
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
        yield return instance.panelStackController.Disappear<T>();
        
        if (blockInput == true)
        {
            UnblockInput();
        }
        
        afterDisappearFinish.CallIfNotNull();

        uiLock = false;
    }

    static IEnumerator _DisappearTo(PanelContext panelContext,
                                    System.Action<PanelContext> beforeNewPanelAppearStart = null,
                                    System.Action afterDisappearFinish = null,
                                    bool blockInput = true)
    {
        var stTm = Time.time;
        while (uiLock && (stTm + uiLockTimeOut) > Time.time)
        {
            yield return 0;
        }
        uiLock = true;
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
        // Only the target panel and the new-panel callback go to the controller;
        // afterDisappearFinish runs here once that coroutine ends.
        yield return instance.panelStackController.DisappearTo(panelContext, beforeNewPanelAppearStart);
        
        if (blockInput == true)
        {
            UnblockInput();
        }
        
        afterDisappearFinish.CallIfNotNull();

        uiLock = false;
    }

    static IEnumerator _DisappearTo<T>(System.Action<T> beforeNewPanelAppearStart = null,
                                       System.Action afterDisappearFinish = null,
                                       bool blockInput = true) where T : PanelContext
    {
        var stTm = Time.time;
        while(uiLock && (stTm + uiLockTimeOut) > Time.time)
        {
            yield return 0;
        }
        uiLock = true;
        
        if (blockInput == true)
        {
            BlockInput();
        }
        
        yield return instance.panelStackController.DisappearTo<T>(beforeNewPanelAppearStart);
        
        if (blockInput == true)
        {
            UnblockInput();
        }
        
        afterDisappearFinish.CallIfNotNull();

        uiLock = false;
    }

    /// <summary>
    /// A back press while any BlockInput is outstanding, such as during a panel transition, is
    /// dropped rather than queued.
    /// </summary>
    void _DoHardwareBack()
    {
        if (IsInputBlocked() == true)
        {
            return;
        }

        panelStackController.OnHardwareBack();
    }
    
    /// <summary>
    /// 자원 Unload
    /// </summary>
    [ContextMenu("unload")]
    public void UnloadAssets()
    {
        // The AsyncOperation returned is not awaited, so unloading continues after this method
        // returns.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 메모리 정리
    /// </summary>
    [ContextMenu("GC")]
    public void ManualGC()
    {
        // Forces a full collection of the managed heap; ContextMenu lets this be run from the
        // component's inspector menu.
        GC.Collect();
    }
}
