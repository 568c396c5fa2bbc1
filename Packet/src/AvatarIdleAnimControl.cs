/*
 * Runs an idle animation loop through the EmotionAnimationController on the same GameObject.
 * Refresh loads an idle clip, an optional greeting and each shuffle animation from asset bundles,
 * hands them to the controller, and schedules the first play firstAnimTime seconds ahead; Start
 * marks the component started and calls it. Update then plays the greeting once per enable and
 * after that a random shuffle entry, each time waiting the clip's length plus gapTimePerAnim.
 * OnEnable re-arms the greeting and, once Start has run, reloads when the controller holds fewer
 * entries than the shuffle list.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarIdleAnimControl : MonoBehaviour
{
    public string idleName;
    public string greetingAnimName;
    public List<string> shuffleAnimList;

    private EmotionAnimationController ec;

    public float firstAnimTime = 1f;
    public float gapTimePerAnim = 3f ;
    private float nextChangeAnimTime;

    private bool alreadyGreeting = false;
    private bool started = false;

    void Start()
    {
        started = true;
        Refresh();
    }

    public void Refresh()
    {
        ec = GetComponent<EmotionAnimationController>();
        AnimationClipHolder idleHolder = ABManager.LoadAsset<AnimationClipHolder>(idleName + ".fbx");
        Dictionary<string, EmotionAnimationClipInfo> dic = new Dictionary<string, EmotionAnimationClipInfo>();
        // The greeting is stored under the fixed key "greeting", which is the name Update later
        // passes to Play.
        if (!greetingAnimName.IsNullOrEmpty())
        {
            AnimationClipHolder greetingHolder = ABManager.LoadAsset<AnimationClipHolder>(greetingAnimName + ".fbx");
            dic.Add("greeting", new EmotionAnimationClipInfo() { clips = greetingHolder.animationClips });
        }

        for (int i = 0; i < shuffleAnimList.Count; i++)
        {
            AnimationClipHolder holder = ABManager.LoadAsset<AnimationClipHolder>(shuffleAnimList[i] + ".fbx");
            EmotionAnimationClipInfo clipInfo = new EmotionAnimationClipInfo();
            clipInfo.clips = holder.animationClips;
            // Dictionary.Add throws if the shuffle list repeats a name, or if a shuffle entry is
            // called "greeting" while a greeting is set.
            dic.Add(shuffleAnimList[i], clipInfo);
        }
        // Only the holder's first clip is used as the idle clip; when no idle asset loads, the
        // controller is initialised with a null idle clip.
        if(idleHolder != null)
            ec.Init(idleHolder.animationClips[0], dic);
        else
            ec.Init(null, dic);
        nextChangeAnimTime = Time.time + firstAnimTime;
    }

    void OnEnable()
    {
        alreadyGreeting = false;
        // On first activation OnEnable runs before Start, so the started flag leaves the initial
        // load to Start.
        if(started)
        {
            ec = GetComponent<EmotionAnimationController>();
            if (ec != null && ec.animNameToClipInfoMap.Count < shuffleAnimList.Count)
                Refresh();
        }
    }

    void Update()
    {
        if (nextChangeAnimTime < Time.time)
        {
            string animName;
            if(!alreadyGreeting && !greetingAnimName.IsNullOrEmpty())
            {
                animName = "greeting";
                alreadyGreeting = true;
            }
            else
            {
                animName = shuffleAnimList.GetRandom();
            }
            float length = ec.Play(animName, 0.5f, false, false);
            // Example: a play at t=10 returning a 2 s length, with the default 3 s gap, gives the
            // next change at t=15.
            nextChangeAnimTime = Time.time + length + gapTimePerAnim;
        }
    }
}
