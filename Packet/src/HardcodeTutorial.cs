/*
 * Provides the framework for scripted tutorials, plus a few shared focus helpers. Each tutorial is
 * a TutorialBase subclass whose phases dictionary maps step keys to PhaseBase objects, and both
 * look up their definitions by their own runtime type name. A phase runs when CheckCondition
 * accepts the current panel and panel event. Do then clears per-run state and calls _Do, which by
 * default blocks input, freezes scroll views, lets TutorialManager.ExecutePhase run the steps and
 * undoes both. Named coroutines and signals stored in the delegates and signals dictionaries can
 * be looked up by name through MetaCoroutines and MetaSignals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//튜토리얼 하드코딩용 코드 모음

public partial class HardcodeTutorial
{
    /// <summary>
    /// Lets input through only while the panel loads its dummy bag, then puts back the input block
    /// that the surrounding phase relies on.
    /// </summary>
    public static IEnumerator LoadDummyMyBag(MyBagPanel panel)
    {
        TutorialManager.Instance.UnblockInput();
        yield return panel.LoadDummyMyBag();
        TutorialManager.Instance.BlockInput();
    }

    /// <summary>
    /// Finds the condition sub-panel anywhere under the UI root and merges the six condition rows
    /// into one rectangle, so a single box marker and one focus mask cover all of them.
    /// </summary>
    private static IEnumerator FocusFashionShowCondition(PanelContext panel)
    {
        var condPanel = UI.instance.GetComponentInChildren<FashionShowConditionSubPanel>();
        var bounds = UIUtil.GetBoundOf(new RectTransform[] {
            condPanel.transform.Find("Condition/Stat_001") as RectTransform,
            condPanel.transform.Find("Condition/Stat_002") as RectTransform,
            condPanel.transform.Find("Condition/Con_001") as RectTransform,
            condPanel.transform.Find("Condition/Con_002") as RectTransform,
            condPanel.transform.Find("Condition/Con_003") as RectTransform,
            condPanel.transform.Find("Condition/Con_004") as RectTransform,
        });
        TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds, null, false);
        TutorialManager.Instance.EnableFocusMask(bounds, false);
        // Yields once, so the calling step resumes on the next frame with the mask and marker
        // already in place.
        yield return 0;
    }

    /// <summary>
    /// Clears any existing marker first, so the box from FocusFashionShowCondition does not stay up
    /// next to the new box, which covers only the first condition row.
    /// </summary>
    private static IEnumerator FocusFashionShowFirstCondition(FashionShowMyBagPanel panel)
    {
        TutorialManager.Instance.DisableMarker();
        var bounds = UIUtil.GetBoundOf(new RectTransform[] {
            panel.fashionShowConditionSubPanel.transform.Find("Condition/Con_001") as RectTransform,
        });
        TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds, null, false);
        TutorialManager.Instance.EnableFocusMask(bounds, false);
        yield return 0;
    }


    /// <summary>
    /// Removes both the focus mask and the marker that the focus helpers above raise.
    /// </summary>
    private static IEnumerator DisableFocus(PanelContext panel)
    {
        TutorialManager.Instance.DisableFocusMask();
        TutorialManager.Instance.DisableMarker();
        yield return 0;
    }
}

//컨벤션
//TutorialBase : 튜토리얼 ID
//PhaseBase : 튜토리얼 StepKey

//설명
//튜토리얼 ID와 스텝 키로 스텝을 진행한다.
//스텝의 카운팅 조건과 함수형 코드는 동적/정적 캐싱해서 사용할 수 있도록 분리한다.

public partial class HardcodeTutorial
{
    /// <summary>
    /// A tutorial whose class name is its ID; that name is the key into
    /// Def.tutorialDefinition.tutorial.
    /// </summary>
    public class TutorialBase
    {
        /// <summary>
        /// Keys must match the step names listed in Definition.phase, or GetFirstPhase cannot find
        /// them.
        /// </summary>
        public Dictionary<string, PhaseBase> phases = new Dictionary<string, PhaseBase>();

        public string Name => GetType().Name;

        /// <summary>
        /// Looked up again on every access instead of being cached, so it always reflects the
        /// current definition table; null when no entry exists for this type name.
        /// </summary>
        public CTutorialDefinition.TutorialPrototype Definition
        {
            get
            {
                CTutorialDefinition.TutorialPrototype proto;
                if (Def.tutorialDefinition.tutorial.TryGetValue(GetType().Name, out proto))
                    return proto;
                return null;
            }
        }
        /// <summary>
        /// Needs a definition with a non-empty phase list whose first key is present in phases; a
        /// null definition or a missing key makes this throw.
        /// </summary>
        public PhaseBase GetFirstPhase()
        {
            string phaseKey = Definition.phase[0];
            PhaseBase phase = phases[phaseKey];
            return phase;
        }

        /// <summary>
        /// Builds a new list on each call by appending every phase's reward list in dictionary
        /// enumeration order; phases without rewards add nothing.
        /// </summary>
        public List<CReward> Rewards
        {
            get
            {
                List<CReward> ret = new List<CReward>();
                foreach (KeyValuePair<string, PhaseBase> pair in phases)
                    ret.AddRange(pair.Value.Rewards);
                return ret;
            }
        }
    }

    /// <summary>
    /// One tutorial step keyed by its runtime type name, so a subclass that only inherits another
    /// phase still gets its own definition entry.
    /// </summary>
    public abstract class PhaseBase
    {
        /// <summary>
        /// Both lists are cleared by Init at the start of each Do, so rewards from an earlier run
        /// are dropped.
        /// </summary>
        protected List<CReward> rewards = new List<CReward>();
        protected List<Coroutine> runningCoroutines = new List<Coroutine>();

        protected PhaseBase()
        {
        }

        public string Name => GetType().Name;

        public List<CTutorialST.PhaseStepPrototype> Definition
        {
            get
            {
                List<CTutorialST.PhaseStepPrototype> proto;
                if (Def.tutorialST.phase.TryGetValue(GetType().Name, out proto))
                    return proto;
                return null;
            }
        }

        public List<CReward> Rewards => rewards;

        public List<Coroutine> RunningCoroutines => runningCoroutines;

        /// <summary>
        /// The exact panel type this phase runs on; GenericPhaseBase returns its type argument.
        /// </summary>
        public abstract Type ExpectedPanelType { get; }
        public virtual bool IsCompleted() { return true; }

        public abstract bool CheckCondition(PanelContext panel, PanelEventType eventType);

        public abstract IEnumerator Do(PanelContext panel);

        /// <summary>
        /// Runs first in every Do, before _Do, and resets the rewards and the running coroutines.
        /// </summary>
        protected virtual void Init(PanelContext p)
        {
            rewards.Clear();
            runningCoroutines.Clear();
        }
    }

    /// <summary>
    /// A phase bound to one panel type P; it casts the incoming PanelContext to P and supplies the
    /// default flow of blocking input, freezing scroll views, executing the steps and restoring
    /// both.
    /// </summary>
    public abstract class GenericPhaseBase<P> : PhaseBase
        where P : PanelContext
    {
        public delegate IEnumerator MetaCoroutine(P panel);

        public delegate bool SignalFunc(P panel);

        /// <summary>
        /// Named steps and signals; the constructor seeds them, and subclasses can add more through
        /// these protected fields.
        /// </summary>
        protected Dictionary<string, MetaCoroutine> delegates = new Dictionary<string, MetaCoroutine>();
        protected Dictionary<string, SignalFunc> signals = new Dictionary<string, SignalFunc>();
        /// <summary>
        /// Panel events on which CheckCondition may accept this phase.
        /// </summary>
        private HashSet<PanelEventType> acceptablePanelEvents;
        /// <summary>
        /// Filled by DisableScrollbars so that EnableScrollbars re-enables exactly those
        /// components; null until DisableScrollbars has run on this instance.
        /// </summary>
        private ScrollRect[] scrollRects;

        /// <summary>
        /// By default the phase accepts the appear-finish, uncover-finish and running events.
        /// </summary>
        public GenericPhaseBase() : this(new HashSet<PanelEventType> { PanelEventType.AppearFinish, PanelEventType.UncoverFinish, PanelEventType.Running }) { }
        public GenericPhaseBase(HashSet<PanelEventType> acceptablePanelEvents)
        {
            this.acceptablePanelEvents = acceptablePanelEvents;
            // Registered by name so they can be reached through MetaSignals and MetaCoroutines; if
            // a subclass adds one of these keys again, Dictionary.Add throws.
            signals.Add("WaitForPanelClose", WaitForPanelClose);
            delegates.Add("ResetUIBlock", ResetUIBlock);
            delegates.Add("DisableScrollbars", DisableScrollbars);
            delegates.Add("EnableScrollbars", EnableScrollbars);
        }

        public override Type ExpectedPanelType => typeof(P);

        #region MetaData

        public Dictionary<string, MetaCoroutine> MetaCoroutines => delegates;

        public Dictionary<string, SignalFunc> MetaSignals => signals;

        #endregion

        protected virtual bool CheckSpecificCondition(P panel)
        {
            return true;
        }

        /// <summary>
        /// Sealed, so every phase resets through Init before its own _Do. The as cast gives null
        /// for a panel that is not a P, but CheckCondition accepts only panels whose exact type is
        /// P.
        /// </summary>
        public sealed override IEnumerator Do(PanelContext panel)
        {
            Init(panel);
            yield return _Do(panel as P);
        }

        /// <summary>
        /// Compares runtime types for equality, so a panel that subclasses P does not match. The
        /// &amp;&amp; chain short-circuits, so CheckSpecificCondition runs only after type and
        /// event pass; this matters because some phases use it for side effects such as caching
        /// notification parameters or unclicking a notification.
        /// </summary>
        public sealed override bool CheckCondition(PanelContext panel, PanelEventType eventType)
        {
            return ExpectedPanelType == panel.GetType() &&
                   acceptablePanelEvents.Contains(eventType) && CheckSpecificCondition(panel as P);
        }


        #region Builder

        /// <summary>
        /// Input stays blocked and scroll views stay frozen for the whole of ExecutePhase; the
        /// enable and unblock calls after it run only if the phase finishes.
        /// </summary>
        protected virtual IEnumerator _Do(P panel)
        {
            TutorialManager.Instance.BlockInput();

            yield return DisableScrollbars(panel);

            yield return TutorialManager.Instance.ExecutePhase(panel, this);

            yield return EnableScrollbars(panel);

            TutorialManager.Instance.UnblockInput();
        }

        /// <summary>
        /// Unblocks and then blocks again with no yield in between, which re-applies the input
        /// block in a single frame.
        /// </summary>
        protected IEnumerator ResetUIBlock(P panel)
        {
            TutorialManager.Instance.UnblockInput();
            TutorialManager.Instance.BlockInput();
            yield break;
        }

        #endregion

        /// <summary>
        /// Collects the scroll views from the whole panel hierarchy at call time and keeps them for
        /// EnableScrollbars.
        /// </summary>
        protected virtual IEnumerator DisableScrollbars(P panel)
        {
            scrollRects = panel.GetComponentsInChildren<ScrollRect>();
            foreach (var sr in scrollRects)
                sr.enabled = false;
            yield break;
        }

        /// <summary>
        /// Must follow DisableScrollbars on the same instance, because it re-enables only the
        /// cached array.
        /// </summary>
        protected virtual IEnumerator EnableScrollbars(P panel)
        {
            foreach (var sr in scrollRects)
                sr.enabled = true;
            yield break;
        }

        /// <summary>
        /// Masks everything except the target, points a finger at it, freezes scroll views and then
        /// unblocks input so the target can be tapped. The caller must re-enable the scroll views
        /// and clear the marker and mask afterwards.
        /// </summary>
        protected IEnumerator EnableMarker(P panel, RectTransform targetRectTransform)
        {
            var bounds = UIUtil.GetBoundOf(new RectTransform[] {targetRectTransform});

            TutorialManager.Instance.EnableFocusMask(bounds, false);
            TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.finger, bounds);

            yield return DisableScrollbars(panel);

            TutorialManager.Instance.UnblockInput();

            yield break;
        }

        /// <summary>
        /// Public wrappers around TutorialManager.BlackOut and ShowUI; several phases declare a
        /// private method with the same name and parameter type, and that method hides these.
        /// </summary>
        public IEnumerator BlackOut(P panel)
        {
            yield return TutorialManager.Instance.BlackOut();
        }

        public IEnumerator ShowUI(P panel)
        {
            yield return TutorialManager.Instance.ShowUI();
        }

        /// <summary>
        /// Signal that turns true once the panel starts disappearing or is deactivated behind
        /// another panel.
        /// </summary>
        protected bool WaitForPanelClose(P panel)
        {
            return panel.state == PanelState.Disappearing || panel.state == PanelState.DeActiveInBack;
        }

        //ButtonCallback Hook
        public class ButtonOnClickHooker
        {
            /// <summary>
            /// The whole original event object is kept, so one assignment in ResetButtonHandler
            /// brings back every original listener.
            /// </summary>
            private Button.ButtonClickedEvent previousHandler;
            private Button button;

            /// <summary>
            /// Swaps in a fresh event that holds only newHandler, so the original listeners stay
            /// silent until reset unless newHandler forwards to GetPreviousHandler. Hooking the
            /// same button twice without a reset makes the second hooker capture the first one's
            /// event, so resets must run in reverse order.
            /// </summary>
            public ButtonOnClickHooker(Button button, UnityAction newHandler)
            {
                this.button = button;
                previousHandler = button.onClick;
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(newHandler);
            }

            public void ResetButtonHandler()
            {
                button.onClick = previousHandler;
            }

            /// <summary>
            /// Lets a replacement handler call the original listeners itself, either before or
            /// after its own work.
            /// </summary>
            public Button.ButtonClickedEvent GetPreviousHandler()
            {
                return previousHandler;
            }
        }
    }
}
