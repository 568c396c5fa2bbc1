/*
 * Holds a list of animation clips and a list of indices.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmotionAnimationClipInfo 
{
	public List<AnimationClip> clips;
	public List<int> idxList = new  List<int>();
}
