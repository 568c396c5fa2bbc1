/*
 * Init builds the overlay children: the input blocker, focus mask, curtain, rabbit, message, and
 * one marker per pointing type. By reflection it also creates every public TutorialBase nested in
 * HardcodeTutorial, with that tutorial's non-abstract nested phases keyed by class name. Panel
 * events and the per-frame check both go through OnPanelEventFired, which starts nothing while
 * runningPhase is set. ExecutePhase plays a phase's steps on the overlay, waiting on taps, signals
 * or coroutines and blocking input between waits. FadeOut, FadeIn and FadeClear switch cameras off
 * and on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Runs the HardcodeTutorial phases: a tutorial starts when the first phase of its definition
// accepts a panel event, each next phase starts on a later event (or at once when the top
// panel already fits), and the last one sends TutorialDone.
public class TutorialManager : MonoSingleton<TutorialManager>
{
	public static TutorialManager Instance { get { return instance; } }

	/// <summary>
	/// While false, no tutorial starts or advances.
	/// </summary>
	public bool enable;
	/// <summary>
	/// Cleared whenever a tutorial completes.
	/// </summary>
	public string freePurchaseStockId;
	public CanvasGroup _curtain;
	/// <summary>
	/// Placeholder-to-text pairs substituted into every message, filled by UpdateKeyword.
	/// </summary>
	public Dictionary<string, string> reservedKeyword = new Dictionary<string, string>();

	private GameObject _inputBlocker;
	private GameObject _focusMask;
	private GameObject _rabbit;
	private Text _message;
	private Action onClickMessage;
	/// <summary>
	/// One marker object per pointing type. EnableMarker looks its type up here, so other meta
	/// types must not reach it.
	/// </summary>
	private readonly Dictionary<CTutorialST.MetaType, GameObject> markers = new Dictionary<CTutorialST.MetaType, GameObject>();
	/// <summary>
	/// Cameras currently faded out. DisableCameras turns off only the cameras still listed here.
	/// </summary>
	private readonly List<Camera> fadedCameras = new List<Camera>();

	private readonly List<HardcodeTutorial.TutorialBase> tutorials = new List<HardcodeTutorial.TutorialBase>();
	/// <summary>
	/// Non-null while a phase runs. Events are ignored meanwhile, so phases never overlap.
	/// </summary>
	private HardcodeTutorial.PhaseBase runningPhase;
	/// <summary>
	/// The index in CurrentRunningTutorial.Definition.phase of the next phase to run.
	/// </summary>
	private int phaseIdx;

	public HardcodeTutorial.TutorialBase CurrentRunningTutorial { get; private set; }

	public override void Init()
	{
		_inputBlocker = CreateChild("InputBlocker");
		_focusMask = CreateChild("FocusMask");
		_curtain = CreateChild("Curtain").AddComponent<CanvasGroup>();
		_rabbit = CreateChild("Rabbit");
		_message = CreateChild("Message").AddComponent<Text>();
		foreach (var type in new[] { CTutorialST.MetaType.ring, CTutorialST.MetaType.box, CTutorialST.MetaType.finger, CTutorialST.MetaType.hard_finger })
			markers[type] = CreateChild("Marker_" + type);

		// Phase class names must match the names in the definition's phase list, because GetPhase
		// looks phases up by them.
		foreach (var type in typeof(HardcodeTutorial).GetNestedTypes())
		{
			if (!type.IsSubclassOf(typeof(HardcodeTutorial.TutorialBase)))
				continue;
			var tutorial = (HardcodeTutorial.TutorialBase)Activator.CreateInstance(type);
			foreach (var phaseType in type.GetNestedTypes())
			{
				if (!phaseType.IsAbstract && phaseType.IsSubclassOf(typeof(HardcodeTutorial.PhaseBase)))
					tutorial.phases[phaseType.Name] = (HardcodeTutorial.PhaseBase)Activator.CreateInstance(phaseType);
			}
			tutorials.Add(tutorial);
		}
	}

	private GameObject CreateChild(string name)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(transform, false);
		go.SetActive(false);
		return go;
	}

	#region Flow

	public void OnPanelEventFired(PanelContext panel, PanelEventType eventType)
	{
		if (!enable || panel == null || runningPhase != null)
			return;

		// A running tutorial only listens for its next phase, so no other tutorial starts until it
		// completes.
		if (CurrentRunningTutorial != null)
		{
			var next = GetPhase(CurrentRunningTutorial, phaseIdx);
			if (next != null && next.CheckCondition(panel, eventType))
				StartCoroutine(RunPhase(next, panel));
			return;
		}

		// Tutorials are tried in reflection order, and the first whose first phase accepts the
		// event starts.
		foreach (var tutorial in tutorials)
		{
			if (!IsStartable(tutorial))
				continue;
			var first = GetPhase(tutorial, 0);
			if (first == null || !first.CheckCondition(panel, eventType))
				continue;
			CurrentRunningTutorial = tutorial;
			phaseIdx = 0;
			StartCoroutine(RunPhase(first, panel));
			return;
		}
	}

	// the top panel is looked at every frame (Running): a phase whose condition comes to hold later (a story read to its end) starts then
	private void Update()
	{
		var top = UI.GetTopPanelContext();
		if (top != null && top.state == PanelState.Top)
			OnPanelEventFired(top, PanelEventType.Running);
	}

	private bool IsStartable(HardcodeTutorial.TutorialBase tutorial)
	{
		// A tutorial needs a definition that is enabled, has phases and is not done. With a
		// condition, preTID must also be done and the account level must be at least
		// condition.level.
		var def = tutorial.Definition;
		if (def == null || !def.enable || def.phase.IsNullOrEmpty() || GameData.Account.CheckTutorialDone(tutorial.Name))
			return false;
		if (def.condition == null)
			return true;
		if (!def.condition.preTID.IsNullOrEmpty() && !GameData.Account.CheckTutorialDone(def.condition.preTID))
			return false;
		return GameData.Account.GetLev() >= def.condition.level;
	}

	private HardcodeTutorial.PhaseBase GetPhase(HardcodeTutorial.TutorialBase tutorial, int idx)
	{
		var def = tutorial.Definition;
		HardcodeTutorial.PhaseBase phase;
		// Null when the index runs past the phase list or names a phase the tutorial lacks.
		if (def == null || idx >= def.phase.Count || !tutorial.phases.TryGetValue(def.phase[idx], out phase))
			return null;
		return phase;
	}

	private IEnumerator RunPhase(HardcodeTutorial.PhaseBase phase, PanelContext panel)
	{
		runningPhase = phase;
		yield return phase.Do(panel);
		runningPhase = null;

		// An unfinished phase keeps phaseIdx, so a later event retries it.
		if (!phase.IsCompleted())
			yield break;

		phaseIdx++;
		// For example, after the third of three phases phaseIdx is 3, and the tutorial completes.
		if (phaseIdx >= CurrentRunningTutorial.Definition.phase.Count)
		{
			CompleteTutorial();
			yield break;
		}

		// the next phase may already fit the panel on top
		var top = UI.GetTopPanelContext();
		// The top panel is checked at once instead of waiting for the next Update.
		if (top != null)
			OnPanelEventFired(top, PanelEventType.Running);
	}

	private void CompleteTutorial()
	{
		var tutorial = CurrentRunningTutorial;
		CurrentRunningTutorial = null;
		phaseIdx = 0;
		freePurchaseStockId = null;
		DisableMarker();
		DisableFocusMask();
		HideMessage();
		UnblockInput();

		string tId = tutorial.Name;
		var def = tutorial.Definition;
		// A repeat tutorial sends TutorialDone only once its completed count reaches repeatCount.
		// With repeatCount 3, the first two completions return here.
		if (def.repeat)
		{
			GameData.Account.AddRepeatNTutorialCompleted(tId);
			if (GameData.Account.GetRepeatNTutorialCompletedCount(tId) < def.repeatCount)
				return;
		}
		new Packet.TutorialDone(tId, tutorial.Rewards).Send();
	}

	// plays the steps of the phase's definition: message, markers, curtain, signals and coroutines
	public IEnumerator ExecutePhase<P>(P panel, HardcodeTutorial.GenericPhaseBase<P> phase) where P : PanelContext
	{
		var steps = phase.Definition;
		if (steps == null)
			yield break;

		foreach (var step in steps)
		{
			// Per step, clicked is set by a balloon tap, waitClick by a click meta, hasWait by a
			// signal or coroutine meta, and pointed by a hard finger.
			bool clicked = false;
			bool waitClick = false;
			bool hasWait = false;
			Button pointed = null;

			if (!step.text.IsNullOrEmpty())
				ShowMessage(step.text, ParseVector(step.pos), () => clicked = true, step.rabbitPos);

			if (step.metas != null)
			{
				foreach (var meta in step.metas)
				{
					switch (meta.type)
					{
						case CTutorialST.MetaType.ring:
						case CTutorialST.MetaType.box:
						case CTutorialST.MetaType.finger:
						case CTutorialST.MetaType.hard_finger:
							var bounds = GetBounds(panel, meta.pos);
							// A param written as a vector offsets the marker from the centre of
							// the bounds.
							EnableMarker(meta.type, bounds, meta.CheckParamIsVector() ? ParseVector(meta.param) : (Vector3?)null, meta.focusAnim);
							if (meta.focus)
								EnableFocusMask(bounds, meta.focusAnim);
							// a hard finger's step is ended by the player's tap on the button it points at, not by the balloon
							if (meta.type == CTutorialST.MetaType.hard_finger)
							{
								var fingerTarget = FindTarget(panel, meta.pos);
								pointed = fingerTarget == null ? null : fingerTarget.GetComponent<Button>();
							}
							break;
						case CTutorialST.MetaType.curtain:
							// An empty param gives a fully opaque curtain.
							EnableCurtain(meta.param.IsNullOrEmpty() ? 1f : float.Parse(meta.param, CultureInfo.InvariantCulture));
							break;
						case CTutorialST.MetaType.animation:
							var target = FindTarget(panel, meta.pos);
							var animator = target == null ? null : target.GetComponent<Animator>();
							if (animator != null)
								animator.Play(meta.param);
							break;
						case CTutorialST.MetaType.click:
							waitClick = true;
							break;
						case CTutorialST.MetaType.signal:
							hasWait = true;
							var signal = GetSignal(phase, meta.param);
							// Metas run in listed order, so anything after a signal or coroutine
							// waits for it to end.
							yield return Util.WaitForSignal(() => signal(panel));
							break;
						case CTutorialST.MetaType.coroutine:
							hasWait = true;
							yield return GetCoroutine(phase, meta.param)(panel);
							break;
					}
				}
			}

			// With a hard finger, input passes through until the pointed button is clicked, and
			// the temporary listener is removed afterwards.
			if (pointed != null)
			{
				bool pressed = false;
				UnityAction onPress = () => pressed = true;
				pointed.onClick.AddListener(onPress);
				UnblockInput();
				while (!pressed)
					yield return null;
				BlockInput();
				pointed.onClick.RemoveListener(onPress);
			}
			else if (waitClick || (!step.text.IsNullOrEmpty() && !hasWait))
			{
				// The balloon is awaited on a click meta, or when the step has text but no signal
				// or coroutine. A step with neither shows its overlay and moves on.
				UnblockInput();
				while (!clicked)
					yield return null;
				BlockInput();
			}

			// Message, markers and focus mask clear after every step, but the curtain stays up.
			HideMessage();
			DisableMarker();
			DisableFocusMask();
		}
	}

	private HardcodeTutorial.GenericPhaseBase<P>.SignalFunc GetSignal<P>(HardcodeTutorial.GenericPhaseBase<P> phase, string name) where P : PanelContext
	{
		HardcodeTutorial.GenericPhaseBase<P>.SignalFunc signal;
		// Delegates registered by the phase take precedence over methods found by name.
		if (phase.MetaSignals.TryGetValue(name, out signal))
			return signal;
		return (HardcodeTutorial.GenericPhaseBase<P>.SignalFunc)MetaMethod(typeof(HardcodeTutorial.GenericPhaseBase<P>.SignalFunc), phase, name, typeof(P));
	}

	private HardcodeTutorial.GenericPhaseBase<P>.MetaCoroutine GetCoroutine<P>(HardcodeTutorial.GenericPhaseBase<P> phase, string name) where P : PanelContext
	{
		HardcodeTutorial.GenericPhaseBase<P>.MetaCoroutine coroutine;
		if (phase.MetaCoroutines.TryGetValue(name, out coroutine))
			return coroutine;
		return (HardcodeTutorial.GenericPhaseBase<P>.MetaCoroutine)MetaMethod(typeof(HardcodeTutorial.GenericPhaseBase<P>.MetaCoroutine), phase, name, typeof(P));
	}

	// phases declare their steps' methods privately, possibly in a base phase; the steps several phases share
	// (LoadDummyMyBag, FocusFashionShowCondition...) are HardcodeTutorial's static ones, taking the panel or a base of it
	private Delegate MetaMethod(Type delegateType, object phase, string name, Type panelType)
	{
		// DeclaredOnly, together with the loop over base types, reaches private methods declared
		// in base phases.
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (var type = phase.GetType(); type != null; type = type.BaseType)
		{
			// The method must take exactly one parameter of the panel type.
			var method = type.GetMethod(name, flags, null, new[] { panelType }, null);
			if (method != null)
				return Delegate.CreateDelegate(delegateType, phase, method);
		}
		var shared = typeof(HardcodeTutorial).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { panelType }, null);
		if (shared != null)
			return Delegate.CreateDelegate(delegateType, shared);
		// A name that matches nowhere throws and stops the phase's steps.
		throw new MissingMethodException(phase.GetType().Name, name);
	}

	private Transform FindTarget(PanelContext panel, string path)
	{
		if (path.IsNullOrEmpty())
			return null;
		// The path is looked up under the panel first, then under the UI root.
		var target = panel.transform.Find(path);
		if (target == null && UI.instance != null)
			target = UI.instance.transform.Find(path);
		return target;
	}

	private Bounds GetBounds(PanelContext panel, string pos)
	{
		// A pos starting with "(" is a literal point of zero size. Any other pos is a path, and
		// its RectTransform's bounds are used.
		if (!pos.IsNullOrEmpty() && pos.Trim().StartsWith("("))
			return new Bounds(ParseVector(pos), Vector3.zero);
		return UIUtil.GetBoundOf(new RectTransform[] { FindTarget(panel, pos) as RectTransform });
	}

	private static Vector3 ParseVector(string text)
	{
		if (text.IsNullOrEmpty())
			return Vector3.zero;
		// "(10, -20)" parses to (10, -20, 0). Missing parts stay 0, parts after the third are
		// ignored, and numbers use the invariant culture.
		var parts = text.Trim().Trim('(', ')').Split(',');
		var v = new float[3];
		for (int i = 0; i < parts.Length && i < 3; i++)
			v[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
		return new Vector3(v[0], v[1], v[2]);
	}

	#endregion

	#region Keyword

	public void UpdateKeyword()
	{
		reservedKeyword["{AccountName}"] = GameData.Account.name;
		// on CharacterCreate the new character is not selected yet: the one just made
		CCharacter character = GameData.Character ?? GameData.MyCharacters[GameData.MyCharacters.Count - 1];
		reservedKeyword["{CharacterName}"] = character.name;
	}

	private string ReplaceKeyword(string text)
	{
		// Each pair is replaced in turn, e.g. "{AccountName}" becomes the account's name.
		foreach (var pair in reservedKeyword)
			text = text.Replace(pair.Key, pair.Value);
		return text;
	}

	#endregion

	#region Overlay

	public void BlockInput()
	{
		_inputBlocker.SetActive(true);
	}

	public void UnblockInput()
	{
		_inputBlocker.SetActive(false);
	}

	public void EnableMarker(CTutorialST.MetaType type, Bounds bounds, Vector3? offset = null, bool anim = true)
	{
		var marker = markers[type];
		// The marker is centred on the bounds plus the optional offset and takes the bounds' size.
		marker.transform.position = bounds.center + (offset ?? Vector3.zero);
		(marker.transform as RectTransform).sizeDelta = bounds.size;
		marker.SetActive(true);
		if (anim)
			Util.RollUp(this, 0.3f, 1.5f, 1f, s => marker.transform.localScale = Vector3.one * s);
	}

	public void DisableMarker()
	{
		foreach (var marker in markers.Values)
			marker.SetActive(false);
	}

	public void EnableFocusMask(Bounds bounds, bool anim)
	{
		_focusMask.transform.position = bounds.center;
		var rt = _focusMask.transform as RectTransform;
		_focusMask.SetActive(true);
		// When animated, the mask's size is bounds.size scaled by the value Util.RollUp passes in.
		// Otherwise it takes the bounds' size at once.
		if (anim)
			Util.RollUp(this, 0.3f, 3f, 1f, k => rt.sizeDelta = bounds.size * k);
		else
			rt.sizeDelta = bounds.size;
	}

	public void DisableFocusMask()
	{
		_focusMask.SetActive(false);
	}

	public void EnableCurtain(float alpha)
	{
		_curtain.gameObject.SetActive(true);
		_curtain.alpha = alpha;
	}

	public void DisableCurtain()
	{
		_curtain.alpha = 0f;
		_curtain.gameObject.SetActive(false);
	}

	public IEnumerator BlackOut()
	{
		// Covers the screen at once, then waits one frame.
		EnableCurtain(1f);
		yield return null;
	}

	public IEnumerator ShowUI()
	{
		// Util.RollUp drives the curtain's alpha, and the curtain is hidden after it finishes.
		yield return Util.RollUp(this, 0.5f, 1f, 0f, a => _curtain.alpha = a);
		DisableCurtain();
	}

	public void ShowMessage(string text, Vector3 pos, Action onClick, string rabbitPos = null)
	{
		_message.text = ReplaceKeyword(text);
		_message.transform.localPosition = pos;
		_message.gameObject.SetActive(true);
		// The rabbit shows only when rabbitPos is given.
		_rabbit.SetActive(!rabbitPos.IsNullOrEmpty());
		_rabbit.transform.localPosition = ParseVector(rabbitPos);
		// This replaces any earlier tap callback, so only the newest message's callback can run.
		onClickMessage = onClick;
	}

	// the player taps the message balloon
	public void OnClickMessage()
	{
		// The callback is read before HideMessage clears it. It can then show the next message
		// without this tap clearing it.
		var onClick = onClickMessage;
		HideMessage();
		onClick.CallIfNotNull();
	}

	private void HideMessage()
	{
		onClickMessage = null;
		_message.gameObject.SetActive(false);
		_rabbit.SetActive(false);
	}

	// cameras faded out stop rendering until faded in or cleared
	public void FadeOut(float time, params Camera[] cameras)
	{
		foreach (var cam in cameras)
		{
			// Duplicates are kept out, so one FadeIn fully removes a camera.
			if (!fadedCameras.Contains(cam))
				fadedCameras.Add(cam);
		}
		StartCoroutine(DisableCameras(time, cameras));
	}

	private IEnumerator DisableCameras(float time, Camera[] cameras)
	{
		// With a time of zero, the cameras turn off at once.
		if (time > 0f)
			yield return new WaitForSeconds(time);
		foreach (var cam in cameras)
		{
			// A camera faded in or cleared during the wait stays on.
			if (fadedCameras.Contains(cam))
				cam.enabled = false;
		}
	}

	public IEnumerator FadeIn(float time, Camera camera)
	{
		fadedCameras.Remove(camera);
		// The camera is on again at once, and the wait only delays the caller.
		camera.enabled = true;
		yield return new WaitForSeconds(time);
	}

	public void FadeClear()
	{
		foreach (var cam in fadedCameras)
		{
			// Destroyed cameras compare equal to null and are skipped.
			if (cam != null)
				cam.enabled = true;
		}
		fadedCameras.Clear();
	}

	#endregion
}
