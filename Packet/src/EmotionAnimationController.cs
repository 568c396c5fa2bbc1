/*
 * An AnimatorOverrideController is built lazily from a per-gender controller in Resources, and
 * clips are swapped into its idle state and its two emotion states. Play alternates between
 * emotion0 and emotion1, so a new clip can crossfade from the one still playing. Update returns to
 * idle when a non-looping clip ends. With a sequence set, Update instead starts the next step a
 * little before the end.
 */
using UnityEngine;
using System.Collections.Generic;

// plays an avatar's idle clip and its named emotion clips, one at a time or as a sequence
public class EmotionAnimationController : AnimationController
{
	private const float defaultCrossFade = 0.3f;

	/// <summary>
	/// When true, each new emotion clip also resets the avatar's facial animation to default.
	/// </summary>
	[HideInInspector]
	public bool resetOnChangeClip = true;

	public Dictionary<string, EmotionAnimationClipInfo> animNameToClipInfoMap = new Dictionary<string, EmotionAnimationClipInfo>();

	private AnimationClip idleClip;
	private Animator animator;
	private LayeredAvatar avatar;
	private AnimatorOverrideController overrideController;

	private string curAnimName;
	private AnimationClip curClip;
	private bool curLoop;
	private float curEndTime;
	/// <summary>
	/// This is 0 or 1 and flips on each Play, choosing which emotion state gets the new clip.
	/// </summary>
	private int slot;

	private List<string> seqNames;
	private NpcAniSeqType seqType;
	private int seqIndex;
	private float seqCrossFade;

	private AnimatorOverrideController OverrideController
	{
		get
		{
			// The components are looked up on first use. Without a LayeredAvatar, the Gender.w
			// controller is loaded.
			if (animator == null)
			{
				animator = GetComponent<Animator>();
				avatar = GetComponent<LayeredAvatar>();
			}
			if (animator == null)
			{
				return null;
			}
			if (overrideController == null)
			{
				overrideController = new AnimatorOverrideController();
				overrideController.name = "emotionOverrider";
				overrideController.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animation/emotionController_" + (avatar != null ? avatar.gender.ToString() : Gender.w.ToString()));
			}
			// The controller is reattached if another one was assigned to the Animator meanwhile.
			if (animator.runtimeAnimatorController != overrideController)
			{
				animator.runtimeAnimatorController = overrideController;
			}
			return overrideController;
		}
	}

	public void Init(AnimationClip idleClip, Dictionary<string, EmotionAnimationClipInfo> animInfoMap)
	{
		this.idleClip = idleClip;
		animNameToClipInfoMap = animInfoMap ?? new Dictionary<string, EmotionAnimationClipInfo>();
		seqNames = null;
		AnimIdle();
	}

	public AnimationClip getIdle()
	{
		return idleClip;
	}

	public void SetIdle(AnimationClip idleClip)
	{
		this.idleClip = idleClip;
		if (curAnimName == null)
		{
			AnimIdle();
		}
	}

	public void AnimIdle()
	{
		curAnimName = null;
		curClip = null;
		PlayState("idle", idleClip, defaultCrossFade);
	}

	// returns the clip's length in seconds (0 when there is no such animation)
	public float Play(string animName, float crossFade = defaultCrossFade, bool isLoop = false, bool forceApply = true, bool applyFacialTransition = false)
	{
		EmotionAnimationClipInfo info;
		if (animName == null || !animNameToClipInfoMap.TryGetValue(animName, out info) || info.clips.IsNullOrEmpty())
		{
			return 0f;
		}
		// Without forceApply, asking for the current animation again only updates looping and
		// leaves the clip running.
		if (!forceApply && animName == curAnimName && curClip != null)
		{
			curLoop = isLoop;
			return curClip.length;
		}

		// With idxList, a random listed index picks the clip, so idxList [0, 2] plays clip 0 or
		// clip 2; without it the first clip plays.
		AnimationClip clip = info.clips[info.idxList.IsNullOrEmpty() ? 0 : info.idxList.GetRandom()];
		curAnimName = animName;
		curClip = clip;
		curLoop = isLoop;
		curEndTime = Time.time + clip.length;
		slot = 1 - slot;
		PlayState("emotion" + slot, clip, crossFade);
		if ((resetOnChangeClip || applyFacialTransition) && avatar != null)
		{
			avatar.PlayFacialExpressionAnim("default");
		}
		return clip.length;
	}

	public void PlaySeq(List<string> animNames, NpcAniSeqType loopType = NpcAniSeqType.seq, float crossFadeOffset = 0f)
	{
		seqNames = animNames;
		seqType = loopType;
		seqCrossFade = crossFadeOffset;
		// rnd starts at a random name and, like any type NextSeqIndex doesn't handle, returns to
		// idle after that one clip.
		seqIndex = loopType == NpcAniSeqType.rnd ? Random.Range(0, animNames.Count) : 0;
		PlaySeqStep(crossFadeOffset);
	}

	public void StopSeq()
	{
		seqNames = null;
	}

	public override void NotifyAvatarChange()
	{
		if (curClip != null)
		{
			// The current clip is replayed without crossfade so the changed avatar shows it at
			// once.
			PlayState("emotion" + slot, curClip, 0f);
		}
		else
		{
			PlayState("idle", idleClip, 0f);
		}
	}

	void Update()
	{
		// Idle, where curClip is null, and looping clips are never ended here.
		if (curClip == null || curLoop)
		{
			return;
		}
		// Example: a 2 s clip started at t=10 in a sequence with offset 0.3 moves on at t=11.7; a
		// lone clip ends at t=12.
		float crossFade = seqNames != null ? seqCrossFade : 0f;
		if (Time.time < curEndTime - crossFade)
		{
			return;
		}
		if (seqNames == null || !NextSeqIndex())
		{
			seqNames = null;
			AnimIdle();
			return;
		}
		PlaySeqStep(crossFade);
	}

	private void PlaySeqStep(float crossFade)
	{
		if (seqNames.IsNullOrEmpty())
		{
			seqNames = null;
			return;
		}
		Play(seqNames[seqIndex], crossFade);
	}

	// moves seqIndex to the next clip; false when the sequence is over
	private bool NextSeqIndex()
	{
		switch (seqType)
		{
			case NpcAniSeqType.loop:
				// With 3 names, index 2 wraps to 0.
				seqIndex = (seqIndex + 1) % seqNames.Count;
				return true;
			case NpcAniSeqType.rndLoop:
				// With 3 names this picks 1 or 2, so index 0 plays only at the start.
				seqIndex = seqNames.Count > 1 ? Random.Range(1, seqNames.Count) : 0;
				return true;
			case NpcAniSeqType.rndLoop1:
				seqIndex = Random.Range(0, seqNames.Count);
				return true;
			case NpcAniSeqType.seq:
				seqIndex++;
				// After the last name this returns false, and Update goes back to idle.
				return seqIndex < seqNames.Count;
		}
		return false;
	}

	private void PlayState(string state, AnimationClip clip, float crossFade)
	{
		var oc = OverrideController;
		if (oc == null)
		{
			return;
		}
		oc[state] = clip;
		// CrossFade takes the duration as a fraction of the state's length; layer -1 and offset 0
		// start the state from its beginning.
		animator.CrossFade(state, crossFade, -1, 0f);
	}
}
