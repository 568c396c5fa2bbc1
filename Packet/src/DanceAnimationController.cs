/*
 * Drives an avatar's Animator through a sequence of dance clips timed to an IBeatProvider's
 * measures. Init stores the provider, parses each clip's beat count and source BPM from its name,
 * and installs an AnimatorOverrideController whose index-named slots hold the clips. Each Update,
 * CheckClipChange crossfades to the next clip shortly before the scheduled measure and schedules
 * the following change, and Animator speed becomes the provider's BPM over the clip's adjusted
 * BPM. In Flexible mode ClipInfo.Adjust picks a multiplier from bpmAdjustValues so a clip can run
 * at double, two-thirds or similar rates of its source BPM.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

// 어떤 BPM에도 박자에 맞춰 움직일 수 있도록 함
public class BpmAdjustValue
{
	public BpmAdjustValue (float bpmMult, Func<int, int> beatCountAdjuster)
	{
		this.bpmMult = bpmMult;
		this.beatCountAdjuster = beatCountAdjuster;
	}

	public float bpmMult;
	public Func<int,int> beatCountAdjuster;
}

public class DanceAnimationController : AnimationController
{
	/// <summary>
	/// Ordered from the largest multiplier to the smallest, the order Adjust walks it in. Each
	/// entry scales the clip's BPM and maps its beat count to match.
	/// </summary>
	public static BpmAdjustValue[] bpmAdjustValues = new BpmAdjustValue[]
	{
		new BpmAdjustValue(2.0f, (beatCount) => {return beatCount * 2;}),
		new BpmAdjustValue(4.0f / 3.0f, (beatCount) => {return beatCount;}),
		new BpmAdjustValue(1.0f, (beatCount) => {return beatCount;}),
		new BpmAdjustValue(2.0f / 3.0f, (beatCount) => {return beatCount / 2;}),
		new BpmAdjustValue(1.0f / 2.0f, (beatCount) => {return beatCount / 2;}),
	};

	/// <summary>
	/// Per-clip timing: the source beat count and BPM, plus the values chosen by the last Adjust
	/// call, which the getters return.
	/// </summary>
	public class ClipInfo
	{
		public AnimationClip clip;

		const float sqrt2 = 1.4142f;

		private int beatCount;
		private int adjustedBeatCount;
		private float bpm;
		// 아무 timeScale도 적용되지 않으면 1초동안 한 마디 재생
		private float adjustedBpm = 1; 

		public ClipInfo (AnimationClip clip, int beatCount, float bpm)
		{
			this.clip = clip;
			this.beatCount = beatCount;
			this.bpm = bpm;
		}

		public float GetBpm()
		{
			return adjustedBpm;
		}

		public int GetBeatCount()
		{
			return adjustedBeatCount;
		}

		/// <summary>
		/// Margin in beats scaled by the chosen multiplier; with multiplier 2 the one-beat margin
		/// becomes 2.
		/// </summary>
		public float GetMarginBeats()
		{
			return marginBeats * adjustedBpm / bpm;
		}

		public void Adjust(DanceSyncMode syncMode, DanceSyncPreference syncPreference, float musicBPM)
		{
			// Starts from the unscaled values, so ForceSync and any other non-Flexible mode keep
			// the clip's own BPM and beat count.
			adjustedBpm = bpm;
			adjustedBeatCount = beatCount;
			if (syncMode == DanceSyncMode.Flexible)
			{
				float curBpmMult = musicBPM / bpm;

				// 선호하는 high BPM, low BPM 거리 비율 곱
				float preferenceRate = 0.5f; // Mid
				// Faster puts each threshold near the larger multiplier of its pair, so larger
				// multipliers are chosen less often and the Animator, whose speed is music BPM
				// over adjusted BPM, runs faster; Slower does the reverse.
				switch(syncPreference)
				{
				case DanceSyncPreference.Faster:
					preferenceRate = 0.1f;
					break;
				case DanceSyncPreference.Mid:
					preferenceRate = 0.5f;
					break;
				case DanceSyncPreference.Slower:
					preferenceRate = 0.9f;
					break;
				}

				for (int i = 0; i < bpmAdjustValues.Length; ++i)
				{
					var bpmAdjust = bpmAdjustValues[i];
					if(i < bpmAdjustValues.Length - 1)
					{
						var nextBpmAdjust = bpmAdjustValues[i + 1];

						// Threshold between this multiplier and the next. Example: clip at 100
						// BPM, music at 180, Mid: ratio 1.8 exceeds (2 + 4/3) / 2 = 1.67, so
						// adjusted BPM is 200, beat count doubles and speed is 0.9; with Faster
						// the first threshold is 1.93, so 4/3 wins and speed is 1.35.
						float bpmCriticalValue = bpmAdjust.bpmMult * (1 - preferenceRate) + nextBpmAdjust.bpmMult * preferenceRate;
						if(curBpmMult > bpmCriticalValue)
						{
							adjustedBpm = bpm * bpmAdjust.bpmMult;
							adjustedBeatCount = bpmAdjust.beatCountAdjuster(beatCount);
							break;
						}
					}
					else
					{
						// Reached only when every threshold failed, so the slowest multiplier
						// takes the lowest ratios.
						adjustedBpm = bpm * bpmAdjust.bpmMult;
						adjustedBeatCount = bpmAdjust.beatCountAdjuster(beatCount);
					}
				}
			}
		}
	}

	/// <summary>
	/// One beat of lead, used for the first change and scaled per clip by GetMarginBeats.
	/// </summary>
	public const float marginBeats = 1;

	DanceSyncMode syncMode = DanceSyncMode.Flexible;
	DanceSyncPreference syncPreference = DanceSyncPreference.Mid;

	/// <summary>
	/// -1 means no clip has started; GetCurrentClipInfo returns null then and Update keeps speed at
	/// 1.
	/// </summary>
	int currentClipIndex = -1;
	List<ClipInfo> clipInfos; 

	[HideInInspector]
	public bool resetOnChangeClip = true;

	IBeatProvider beatProvider;

	Animator animator;
	LayeredAvatar avatar;

	public void SetSyncMode(DanceSyncMode danceSyncMode)
	{
		syncMode = danceSyncMode;
	}

	public void SetSyncPreference(DanceSyncPreference danceSyncPreference)
	{
		syncPreference = danceSyncPreference;
	}

	/// <summary>
	/// Does nothing until Init supplies a beat provider; Init also sets the animator field through
	/// the override controller getter, which the rest of Update needs.
	/// </summary>
	void Update()
	{
		if(beatProvider == null)
		{
			return;
		}

		CheckClipChange();

		var clipInfo = GetCurrentClipInfo ();
		if (clipInfo == null)
			animator.speed = 1;
		else
		{
			float avatarBpm = beatProvider.BPM;
			animator.speed = avatarBpm / clipInfo.GetBpm ();
		}
	}

	public ClipInfo GetCurrentClipInfo()
	{
		if (currentClipIndex == -1)
			return null;

		return clipInfos [currentClipIndex];
	}

	public int GetClipInfoCount()
	{
		if (clipInfos == null)
			return 0;

		return clipInfos.Count;
	}

    public override void NotifyAvatarChange()
    {
		if(clipInfos == null || currentClipIndex < 0 || currentClipIndex >= clipInfos.Count)
		{
			return;
		}
		var clipInfo = clipInfos[currentClipIndex];
		// Restarts the current state with a fade lasting 0.9 of the margin's share of margin plus
		// clip beats.
		animator.CrossFade (currentClipIndex.ToString (), (clipInfo.GetMarginBeats() / (clipInfo.GetMarginBeats() + clipInfo.GetBeatCount())) * 9.0f / 10.0f, -1, 0.0f);
    }

	void CheckClipChange()
	{
		// Measures count four beats each, so beat counts are divided by 4 wherever they meet
		// measures.
		var curMeasure = beatProvider.GetCurMeasure ();
		// lastMeasure is 0 until first assigned, so this branch handles calls after Init; the else
		// branch runs only when the last recorded measure was negative.
		if (lastMeasure >= 0)
		{
			if (clipInfos.Count > 0) 
			{
				// With currentClipIndex at -1 this picks clip 0, and the modulo loops back to the
				// first clip after the last.
				var nextClipIndex = (currentClipIndex + 1) % clipInfos.Count;
				var nextClipInfo = clipInfos [nextClipIndex];
				
				// 다음 예약된 댄스 전환 시간 되기 전에 운율에 맞는 안무 전환
				nextClipInfo.Adjust(syncMode, syncPreference, beatProvider.BPM); // 다음 BPM 예상 가능
				// Switches a quarter of the margin beats, in measures, ahead of the scheduled
				// change: with Init's value of 1 and a margin of 1, the first clip starts at
				// measure 0.75.
				if (curMeasure >= nextClipChangeMeasure - nextClipInfo.GetMarginBeats() / 4.0f)
				{
					nextClipInfo.Adjust (syncMode, syncPreference, beatProvider.BPM);
					animator.speed = (beatProvider.BPM / nextClipInfo.GetBpm());
					// The normalized fade is 0.9 of one part in beat count plus one; for 8 beats
					// that is 0.1 of the state length.
					animator.CrossFade (nextClipIndex.ToString (), (1.0f / (1.0f + nextClipInfo.GetBeatCount())) * 9.0f / 10.0f, -1, 0);
                    if (resetOnChangeClip)
                    {
						avatar.PlayFacialExpressionAnim ("default");
                    }
                    // Moves the next change on by this clip's adjusted length in measures; 8 beats
                    // advance it by 2.
                    nextClipChangeMeasure += nextClipInfo.GetBeatCount() / 4.0f;
					currentClipIndex = nextClipIndex;
				}
			}
		}
		else if(curMeasure >= 0)
		{
			currentClipIndex = 0;
			var clipInfo = clipInfos [currentClipIndex];
			clipInfo.Adjust(syncMode, syncPreference, beatProvider.BPM);

			animator.speed = (beatProvider.BPM / clipInfo.GetBpm());
			animator.CrossFade (currentClipIndex.ToString (), 1.0f / 9.0f, -1, 1.0f / (1.0f + clipInfo.GetBeatCount()));

			nextClipChangeMeasure = clipInfo.GetBeatCount () / 4.0f;
		}

		// Plays the metronome clip at full volume when a new measure begins and at 0.3 volume on
		// each other beat.
		if (metronome) 
		{
			if (Mathf.Floor (lastMeasure) != Mathf.Floor (curMeasure)) 
			{
				AudioSource.PlayClipAtPoint (AvatarTestPanel.instance.metronom, Vector3.zero);
			} 
			else if (Mathf.Floor (lastMeasure * 4) != Mathf.Floor (curMeasure * 4)) 
			{
				AudioSource.PlayClipAtPoint (AvatarTestPanel.instance.metronom, Vector3.zero, 0.3f);
			} 
			else if (Mathf.Floor (lastMeasure * 8) != Mathf.Floor (curMeasure * 8)) 
			{
			}
		}

		lastMeasure = curMeasure;
	}

	bool metronome = false;

	public void ToggleMetronome()
	{
		metronome = !metronome;
	}

	AnimatorOverrideController _animatorOverrideController = null;
	/// <summary>
	/// Built lazily on first use: it needs an Animator with a controller, then loads the
	/// gender-specific base controller from Resources and installs the override. Later calls
	/// reinstall it if the Animator's controller was replaced. It also fills the animator and
	/// avatar fields used elsewhere.
	/// </summary>
	AnimatorOverrideController animatorOverrideController
	{
		get
		{
			// create
			if(_animatorOverrideController == null)
			{
				animator = GetComponent<Animator> ();
				if (animator == null)
				{
					return null;
				}
				if (animator.runtimeAnimatorController == null)
				{
					return null;
				}

				_animatorOverrideController = new AnimatorOverrideController ();
				_animatorOverrideController.hideFlags = HideFlags.None;
				_animatorOverrideController.name = "danceOverrider";

				avatar = GetComponent<LayeredAvatar> ();

				_animatorOverrideController.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animation/danceController_" + avatar.gender.ToString());

				animator.runtimeAnimatorController = _animatorOverrideController;
			}
			// validate
			else if(animator.runtimeAnimatorController != _animatorOverrideController)
			{
				animator.runtimeAnimatorController = _animatorOverrideController;
			}
			return _animatorOverrideController;
		}
	}

    public IBeatProvider GetBeatProvider()
    {
        return beatProvider;
    }
    private float lastMeasure;
    private float nextClipChangeMeasure;

	AnimationClip idleClip;
	/// <summary>
	/// Clip names carry their timing after '@' separators, so a clip named walk@8@120 gives 8 beats
	/// at 120 BPM; a name without both parts, or with non-numeric parts, throws.
	/// </summary>
	void SetClipInfo(AnimationClip idleClip, List<AnimationClip> clips)
	{
		this.idleClip = idleClip;
        clipInfos = new List<ClipInfo>();
		if(clips != null)
		{
			foreach (var clip in clips)
			{
				var splited = clip.name.Split ('@');
				var beatCount = int.Parse (splited [1]);
				var bpm = float.Parse (splited [2]);
				clipInfos.Add (new ClipInfo (clip, beatCount, bpm));
			}
		}
	}

	public void SetIdle(AnimationClip idleClip)
	{
		this.idleClip = idleClip;
		animatorOverrideController ["idle"] = idleClip;
	}

    /// <summary>
    /// Replaces the clip list and restarts scheduling from the first clip; lastMeasure is not reset
    /// here.
    /// </summary>
    public void Init(IBeatProvider beatProvider, AnimationClip idleClip, List<AnimationClip> clips)
    {
        this.beatProvider = beatProvider;
        this.nextClipChangeMeasure = marginBeats;
        this.currentClipIndex = -1;

		SetClipInfo (idleClip, clips);
		InitAnimatorOverrideController();
    }

	public void InitAnimatorOverrideController()
	{
		if (animatorOverrideController == null)
		{
			return;
		}
		if (clipInfos == null)
		{
			return;
		}

		animatorOverrideController ["idle"] = idleClip;

		// Each clip goes into the override slot named by its index, the same string
		// CheckClipChange passes to CrossFade.
		for (int i = 0; i < clipInfos.Count; ++i)
		{
			animatorOverrideController[i.ToString()] = clipInfos[i].clip;
		}
	}
}
