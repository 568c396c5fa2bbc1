/*
 * Plays named poses by overriding numbered slots of a gender-specific animator controller with
 * supplied clips. Init must run before Pose: it fills the override controller and records each
 * "set@clip" key against an index string. Pose plays that index as a state name and remembers it
 * for NotifyAvatarChange.
 */
using UnityEngine;

public class PoseAnimationController : AnimationController
{
    readonly StringMap poseKeyToIndexMap = new StringMap();
    private UnityEngine.Animator animator;
    private LayeredAvatar avatar;
	private string currentClipIndex;
    private UnityEngine.AnimatorOverrideController _animatorOverrideController;
    
    /// <summary>
    /// While no override exists, each access fetches the Animator and LayeredAvatar and returns
    /// null if either the Animator or its controller is missing. Otherwise it wraps the
    /// "danceController_"+gender asset and attaches it. Later accesses reattach the override if the
    /// animator's controller was replaced.
    /// </summary>
    UnityEngine.AnimatorOverrideController animatorOverrideController
    {
        get
        {
            if (_animatorOverrideController == null)
            {
                animator = GetComponent<UnityEngine.Animator>();
                avatar = GetComponent<LayeredAvatar>();
                if (animator == null)
                {
                    return null;
                }
                if(animator.runtimeAnimatorController == null){
                    return null;
                }
                _animatorOverrideController = new UnityEngine.AnimatorOverrideController();
                _animatorOverrideController.hideFlags = 0;
                _animatorOverrideController.name = "poseOverrider";
                _animatorOverrideController.runtimeAnimatorController = MonoSingleton<CachedAsset>.instance.GetAssetNow<RuntimeAnimatorController>(AssetWhere.Resource, "danceController_"+avatar.gender.ToString());
                animator.runtimeAnimatorController = _animatorOverrideController;
            }
            else if (animator.runtimeAnimatorController != _animatorOverrideController){
                animator.runtimeAnimatorController = _animatorOverrideController;
            }
            return _animatorOverrideController;
        }
    }
    
    public void Init(string poseSetName, AnimationClipHolder animationClip)
    {
        Init(new Map<AnimationClipHolder>(){
            {poseSetName, animationClip}
        });
    }
    
    /// <summary>
    /// Indices run 0,1,2... across all sets in enumeration order, e.g. set A {idle, wave} then B
    /// {sit} gives A@idle "0", A@wave "1", B@sit "2". Each index string names both the overridden
    /// clip slot and the state played later.
    /// </summary>
    public void Init(Map<AnimationClipHolder> animationClips)
    {
        int clipIndex = 0;
        poseKeyToIndexMap.Clear();
		// Cleared so NotifyAvatarChange does nothing until a Pose succeeds.
		currentClipIndex = null;
        foreach (var kv in animationClips)
        {
            for(var i=0; i<kv.Value.animationClips.Count; ++i)
            {
                var poseKey = kv.Key + "@" + kv.Value.animationClips[i].name;
                poseKeyToIndexMap[poseKey] = clipIndex.ToString();
                animatorOverrideController[clipIndex.ToString()] = kv.Value.animationClips[i];
                clipIndex++;
            }
        }

        gameObject.SetActive(true);
    }
    
    public void Pose(string poseSetName, string clipName, bool smoothly = true)
    {
        var poseKey = poseSetName + "@" + clipName;
        // Keys Init did not register play nothing.
        if (poseKeyToIndexMap.TryGetValue(poseKey, out currentClipIndex))
        {
        	if(smoothly)
            {
            	animator.CrossFadeInFixedTime(currentClipIndex, 0.2f);
            }
            else
        	{
            	animator.Play(currentClipIndex);
            }
        }
    }
    
    public override void NotifyAvatarChange()
    {
        // Skips when the component is inactive or disabled, or no pose has been recorded.
        if (!isActiveAndEnabled || currentClipIndex.IsNullOrEmpty())
        {
            return;
        }
        animator.Play(currentClipIndex);
    }
}
