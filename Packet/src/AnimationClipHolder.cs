/*
 * Holds a list of animation clips on a component; it has no behavior.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationClipHolder : MonoBehaviour {
	public List<AnimationClip> animationClips = new List<AnimationClip>();
}
