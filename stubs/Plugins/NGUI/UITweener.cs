// Stand-in for NGUI (Tasharen): UITweener, the base of the tweens; playing only enables it, nothing animates.
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public float delay;
	public float duration = 1f;

	public void Play(bool forward)
	{
		enabled = true;
	}
}
