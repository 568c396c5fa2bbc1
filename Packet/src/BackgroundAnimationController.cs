using UnityEngine;

// plays a background's animations in time with the music: animSpeed = bpm / baseBpm
public class BackgroundAnimationController : MonoBehaviour
{
	public float baseBpm = 120f;
	public float animSpeed = 1f;

	public void SetBpm(float bpm)
	{
		// At 180 bpm with baseBpm 120, animators play at 1.5x. Only animators present at this call
		// change.
		animSpeed = bpm / baseBpm;
		foreach (var animator in GetComponentsInChildren<Animator>())
		{
			animator.speed = animSpeed;
		}
	}
}
