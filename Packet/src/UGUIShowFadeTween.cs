using UnityEngine;

// Shows and hides its object by fading it in and out.
[RequireComponent(typeof(CanvasGroup))]
public class UGUIShowFadeTween : UGUIShowTween
{
	protected override void Apply(float t)
	{
		// Fades instead of scaling: t 0 is fully transparent, 1 fully opaque.
		GetComponent<CanvasGroup>().alpha = t;
	}
}
