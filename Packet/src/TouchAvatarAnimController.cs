using UnityEngine;
using System.Collections.Generic;

// while enabled, a tap on the avatar (seen through cam) plays one of its touch reactions
public class TouchAvatarAnimController : MonoBehaviour
{
	public Camera cam;
	public List<string> touchAnimNames = new List<string>();

	// the touch reactions by name, for the EmotionAnimationController
	public Dictionary<string, EmotionAnimationClipInfo> GetAnimInfoMap()
	{
		var map = new Dictionary<string, EmotionAnimationClipInfo>();
		foreach (var animName in touchAnimNames)
		{
			// Names without a loadable holder are left out of the map.
			var holder = ABManager.LoadAsset<AnimationClipHolder>(animName + ".fbx");
			if (holder != null)
			{
				map[animName] = new EmotionAnimationClipInfo { clips = holder.animationClips };
			}
		}
		return map;
	}

	void Update()
	{
		if (cam == null || touchAnimNames.Count == 0 || !Input.GetMouseButtonDown(0))
		{
			return;
		}
		// the avatar stands about 1.7 high and 0.6 wide at its transform
		Vector3 feet = cam.WorldToScreenPoint(transform.position);
		Vector3 head = cam.WorldToScreenPoint(transform.position + Vector3.up * 1.7f);
		// The hit box is 0.4 of the on-screen height wide, e.g. 500 px tall gives ±100 px around
		// the feet.
		float halfWidth = Mathf.Abs(head.y - feet.y) * 0.2f;
		Vector3 tap = Input.mousePosition;
		// Only taps between the feet and head heights count; with the head drawn below the feet,
		// no tap matches.
		if (tap.y < feet.y || tap.y > head.y || Mathf.Abs(tap.x - feet.x) > halfWidth)
		{
			return;
		}
		var emotion = GetComponent<EmotionAnimationController>();
		if (emotion != null)
		{
			emotion.Play(touchAnimNames.GetRandom(), 0.2f);
		}
	}
}
