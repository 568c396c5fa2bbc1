using System;
using System.Collections;
using UnityEngine;

// A small UI object the reward effects move around: fades in and out, pulses when something reaches it.
[RequireComponent(typeof(CanvasGroup))]
public class UIAnimatableObject : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	/// <summary>
	/// Never changed here, so every pulse and Init return the scale to one.
	/// </summary>
	private Vector3 baseScale = Vector3.one;

	public Vector2 Size
	{
		get { return GetComponent<RectTransform>().rect.size; }
	}

	public void Init()
	{
		this.canvasGroup = GetComponent<CanvasGroup>();
		this.canvasGroup.alpha = 1f;
		transform.localScale = this.baseScale;
	}

	public Coroutine FadeIn(float duration, Action<UIAnimatableObject> onFinish = null)
	{
		return Fade(0f, 1f, duration, onFinish);
	}

	public Coroutine FadeOut(float duration, Action<UIAnimatableObject> onFinish = null)
	{
		return Fade(1f, 0f, duration, onFinish);
	}

	private Coroutine Fade(float from, float to, float duration, Action<UIAnimatableObject> onFinish)
	{
		// Fade may come before Init; Init also sets alpha to 1 and resets the scale before the
		// fade starts.
		if (this.canvasGroup == null)
		{
			Init();
		}
		return Util.RollUp(this, duration, from, to, v => this.canvasGroup.alpha = v, null, null, () => onFinish.CallIfNotNull(this));
	}

	// a short pulse bigger than its size and back
	public void OverShooting()
	{
		// The pulse runs on this object's coroutines, so deactivating it midway leaves the scale
		// where it stopped.
		StartCoroutine(Pulse(1.3f, 0.2f));
	}

	// a small pulse while it flies, to catch the eye
	public void Highlight()
	{
		StartCoroutine(Pulse(1.15f, 0.15f));
	}

	private IEnumerator Pulse(float scale, float duration)
	{
		// Each half takes duration / 2. For OverShooting that is 0.1 s up to 1.3 and 0.1 s back to
		// 1.
		yield return Util.RollUp(this, duration / 2f, 1f, scale, v => transform.localScale = this.baseScale * v);
		yield return Util.RollUp(this, duration / 2f, scale, 1f, v => transform.localScale = this.baseScale * v);
	}
}
