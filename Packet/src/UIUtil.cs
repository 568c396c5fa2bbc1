/*
 * Small UI helpers: the world-space box around rect transforms, a panel's stack tweens played as a
 * coroutine to wait on, a camera shake run on the UICoroutineExecutor singleton, and setting a
 * local Y.
 */
using System.Collections;
using UnityEngine;

public static class UIUtil
{
	// the world-space box around the given rects
	public static Bounds GetBoundOf(params RectTransform[] rectTransforms)
	{
		var corners = new Vector3[4];
		Bounds bounds = new Bounds();
		// The box starts at the first real corner so the origin is not pulled in. If every rect is
		// null, or none is given, the default Bounds (zero centre, zero size) is returned.
		bool first = true;
		foreach (var rectTransform in rectTransforms)
		{
			if (rectTransform == null)
			{
				continue;
			}
			rectTransform.GetWorldCorners(corners);
			foreach (var corner in corners)
			{
				if (first)
				{
					bounds = new Bounds(corner, Vector3.zero);
					first = false;
				}
				else
				{
					bounds.Encapsulate(corner);
				}
			}
		}
		return bounds;
	}

	// plays the tweens the object's PanelStackAnimation has for that direction and waits for the longest
	public static IEnumerator PlayPanelStackAnimation(GameObject go, TweenDirection direction)
	{
		var animation = go.GetComponent<PanelStackAnimation>();
		if (animation == null)
		{
			var holder = go.GetComponent<PanelStackAnimationHolder>();
			// If the object has no PanelStackAnimation of its own, the one its
			// PanelStackAnimationHolder references is used.
			animation = holder == null ? null : holder.panelStackAnimation;
		}
		var tweeners = animation == null ? null : animation.GetTweener(direction);
		if (tweeners == null)
		{
			yield break;
		}
		float duration = 0f;
		foreach (var tweener in tweeners)
		{
			tweener.Play(true);
			// Waits for the tween that ends last. For example, delays 0.2 and 0 with durations 0.5
			// and 0.6 give a 0.7 second wait.
			duration = Mathf.Max(duration, tweener.delay + tweener.duration);
		}
		yield return new WaitForSeconds(duration);
	}

	public static void CamShake(float duration)
	{
		var camera = Camera.main;
		if (camera != null)
		{
			// A static class can't start coroutines, so the executor runs the shake. With no main
			// camera, nothing happens.
			MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(Shake(camera.transform, duration));
		}
	}

	private static IEnumerator Shake(Transform target, float duration)
	{
		Vector3 origin = target.localPosition;
		// Uses real time, so Time.timeScale does not change how long it lasts. A duration of zero
		// or less skips the loop.
		float end = Time.realtimeSinceStartup + duration;
		while (Time.realtimeSinceStartup < end)
		{
			// Each frame the camera moves up to 10 units in x and y from the position saved at the
			// start, and that position is restored at the end.
			target.localPosition = origin + (Vector3)(Random.insideUnitCircle * 10f);
			yield return null;
		}
		target.localPosition = origin;
	}

	// puts the object at baseY + offsetY
	public static void ModifyYLocalPos(GameObject go, float baseY, float offsetY)
	{
		Vector3 pos = go.transform.localPosition;
		go.transform.localPosition = new Vector3(pos.x, baseY + offsetY, pos.z);
	}
}
