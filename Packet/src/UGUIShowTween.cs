/*
 * Show and Hide run Play as a coroutine that drives Apply from 0 to 1, or from 1 to 0, through
 * Util.RollUp. Each start first stops any running tween, so the latest call wins. The Immediate
 * variants jump straight to the end state. Subclasses override Apply to change the look.
 */
using System;
using System.Collections;
using UnityEngine;

// Shows and hides its object with a short tween (a scale pop); the object is active only while shown.
public class UGUIShowTween : MonoBehaviour
{
	[SerializeField]
	protected float _duration = 0.2f;

	public Coroutine Show()
	{
		return Show(null, null);
	}

	public Coroutine Show(Action onStart, Action onFinish)
	{
		// Activated first, since a coroutine cannot start on an inactive object.
		gameObject.SetActive(true);
		StopAllCoroutines();
		return StartCoroutine(Play(0f, 1f, onStart, onFinish));
	}

	public Coroutine Hide()
	{
		return Hide(null, null);
	}

	public Coroutine Hide(Action onStart, Action onFinish)
	{
		// An inactive object cannot run the tween, so both callbacks fire at once.
		if (!isActiveAndEnabled)
		{
			onStart.CallIfNotNull();
			HideImmediate();
			onFinish.CallIfNotNull();
			return null;
		}
		StopAllCoroutines();
		return StartCoroutine(Play(1f, 0f, onStart, () =>
		{
			gameObject.SetActive(false);
			onFinish.CallIfNotNull();
		}));
	}

	public void ShowImmediate()
	{
		StopAllCoroutines();
		gameObject.SetActive(true);
		Apply(1f);
	}

	public void HideImmediate()
	{
		StopAllCoroutines();
		Apply(0f);
		gameObject.SetActive(false);
	}

	private IEnumerator Play(float from, float to, Action onStart, Action onFinish)
	{
		onStart.CallIfNotNull();
		yield return Util.RollUp(this, this._duration, from, to, Apply, null, Util.EasedInOutValue);
		onFinish.CallIfNotNull();
	}

	// 0: hidden, 1: shown
	protected virtual void Apply(float t)
	{
		transform.localScale = Vector3.one * t;
	}
}
