/*
 * IMGUI tool that lists animation holder assets found on disk and applies a clicked clip as the
 * avatar's idle. Show closes DanceSelector if it is open, creates one hidden host GameObject if
 * needed, and attaches or reuses this component. It then stores the avatar provider and callback,
 * rescans the folder, and enables the emotion controller. While open, OnGUI draws two draggable
 * windows. One stores the chosen sequence in the static selectedSequenceName; the other loads that
 * holder on every draw and lists its clips. OnClose runs the callback and destroys only the
 * component, so the host object is kept for reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class NormalAnimSelector : MonoBehaviour
{
    /// <summary>
    /// Shared by all openings; it stays alive after closing because OnClose destroys only the
    /// component.
    /// </summary>
    private static GameObject updater = null;
    public delegate void SelectAnimFunction();
    public SelectAnimFunction Callback;
    private Vector2 sequenceScrollPosition;
    private Vector2 clipScrollPosition;
    private IAvatarProvider ap;
    private List<string> sequenceNames;
    /// <summary>
    /// These rects are static, so window positions and sizes carry over between openings, as does
    /// selectedSequenceName.
    /// </summary>
    public static Rect sequenceSelectorWindowDimensions = new Rect(0, 60, 220, 500);
    public static Rect clipSelectorWindowDimensions = new Rect(0, 570, 220, 300);
    public static string selectedSequenceName = null;
    /// <summary>
    /// Only files whose name begins with this prefix are listed as sequences.
    /// </summary>
    private readonly string clipHolderPrefix = "a_";

    public bool open
    {
        get;
        private set;
    }

    private static GUIStyle _titleStyle;
    /// <summary>
    /// Falls back to GUI.skin.label when the style was never set or is set to null.
    /// </summary>
    public static GUIStyle titleStyle
    {
        get {
            if (_titleStyle == null)
            {
                _titleStyle = GUI.skin.label;
            }
            return _titleStyle;
        }
        set {
            _titleStyle = value != null ? value : GUI.skin.label;
        }
    }

    /// <summary>
    /// After OnClose removes the component, the host object still exists, so this check also
    /// requires the component.
    /// </summary>
    public static bool IsOpen()
    {
        return updater != null && updater.GetComponent<NormalAnimSelector>() != null;
    }

    public static void Toggle(IAvatarProvider ap, SelectAnimFunction Callback = null)
    {
        if (!IsOpen())
        {
            Show(ap, Callback);
        }
        else
        {
            updater.GetComponent<NormalAnimSelector>().OnClose();
        }
    }

    public static void Show(IAvatarProvider ap, SelectAnimFunction Callback = null)
    {
        if (DanceSelector.IsOpen())
        {
            DanceSelector.Toggle(null, null);
        }
        if (updater == null)
        {
            updater = new GameObject("Normal Anim Selector");
            updater.AddComponent<FS_Cleanup>();
            updater.hideFlags = HideFlags.HideInHierarchy;
        }

        NormalAnimSelector script = updater.GetComponent<NormalAnimSelector>();
        // Reusing an existing component means a repeated Show refreshes its state instead of
        // adding a second component.
        if (script == null) script = updater.AddComponent<NormalAnimSelector>();
        script.Callback = Callback;
        script.open = true;
        script.ap = ap;
        script.FillAllSequenceList();
        // emotion ani controller 없으면 추가해줌
        ap.Avatar.EnableAnimationController<EmotionAnimationController>();
    }

    /// <summary>
    /// Scans only top-level folders named exactly "Animation" under Assets/_assetBundle/,
    /// recursively, and keeps .fbx files whose name starts with "a_". For example,
    /// Animation/idle/a_walk.fbx becomes "a_walk", while b_run.fbx or a_walk.FBX are skipped. The
    /// list is rebuilt from scratch and sorted with the default string comparer.
    /// </summary>
    private void FillAllSequenceList()
    {
        sequenceNames = new List<string>();
        string[] yearsDir = Directory.GetDirectories("Assets/_assetBundle/");
        foreach (string dir in yearsDir)
        {
            string cur = new DirectoryInfo(dir).Name;
            if (cur != "Animation")
            {
                continue;
            }
            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                if (file.EndsWith(".meta"))
                {
                    continue;
                }
                if (!file.EndsWith(".fbx"))
                {
                    continue;
                }
                string f = Path.GetFileNameWithoutExtension(file);
                if (f.StartsWith(clipHolderPrefix))
                {
                    sequenceNames.Add(f);
                }
            }
        }
        sequenceNames.Sort();
    }

    /// <summary>
    /// Escape closes only while open; = and - change the clip window height by 20 pixels per key
    /// press.
    /// </summary>
    private void Update()
    {
        if (open && Input.GetKeyDown(KeyCode.Escape))
        {
            OnClose();
        }
        if (Input.GetKeyDown(KeyCode.Equals))
        {
            clipSelectorWindowDimensions.height += 20;
        }
        if (Input.GetKeyDown(KeyCode.Minus))
        {
            clipSelectorWindowDimensions.height -= 20;
        }
    }

    private void OnGUI()
    {
        if (open)
        {
            // GUI.Window returns the rect after dragging, so assigning it back keeps the moved
            // position; the two ids keep the windows apart.
            sequenceSelectorWindowDimensions = GUI.Window(3112, sequenceSelectorWindowDimensions, DrawSequenceSelector, "Select Anim");
            clipSelectorWindowDimensions = GUI.Window(8011, clipSelectorWindowDimensions, DrawClipSelector, "Select Clip No. " + (selectedSequenceName ?? string.Empty));
        }
    }

    public void OnClose()
    {
        if (Callback != null)
        {
            Callback();
        }
        open = false;
        // Destroying the component ends Update and OnGUI; IsOpen then turns false, while the host
        // object remains for the next Show.
        DestroyImmediate(this);
    }

    private void DrawSequenceSelector(int ID)
    {

        if (GUILayout.Button("Close"))
        {
            OnClose();
        }
        if (GUILayout.Button("Verify Animation Event"))
        {
            VerifyAnimationEvent();
        }
        GUILayout.Label(" ");
        sequenceScrollPosition = GUILayout.BeginScrollView(sequenceScrollPosition);


        // With one column, every item after the first starts a new row; buttons are 60 pixels
        // narrower than the window, e.g. 160 for width 220.
        int COLUMN_COUNT = 1;
        float scaleWidth = (sequenceSelectorWindowDimensions.width - 60) / COLUMN_COUNT;

        GUILayout.BeginHorizontal();

        for (int i = 0; i < sequenceNames.Count; i++)
        {
            if (i % COLUMN_COUNT == 0 && i != 0)
            {
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }

            // This changes the shared skin's button style, so every later button drawn with that
            // skin is left-aligned too.
            GUI.skin.button.alignment = TextAnchor.MiddleLeft;
            if (GUILayout.Button(sequenceNames[i], GUILayout.Width(scaleWidth)))
            {
                selectedSequenceName = sequenceNames[i];
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.EndScrollView();
        GUI.DragWindow();
    }

    private void DrawClipSelector(int ID)
    {

        int COLUMN_COUNT = 2;
        // Width is based on the sequence window, not the clip window; with width 220 each of the
        // two columns is (220 - 58) / 2 = 81 pixels.
        float scaleWidth = (sequenceSelectorWindowDimensions.width - 58) / COLUMN_COUNT;

        if (selectedSequenceName != null)
        {
            // The holder is loaded again on each OnGUI call while a sequence is selected, using
            // the name plus ".fbx".
            AnimationClipHolder sequence = ABManager.LoadAsset<AnimationClipHolder>(selectedSequenceName + ".fbx");
            List<AnimationClip> frames = sequence.animationClips;

            clipScrollPosition = GUILayout.BeginScrollView(clipScrollPosition);
            GUILayout.BeginHorizontal();
            for (int i = 0; i < frames.Count; i++)
            {
                if (i % COLUMN_COUNT == 0 && i != 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }

                if (GUILayout.Button(frames[i].name, GUILayout.Width(scaleWidth)))
                {

                    // The controller is enabled again on each click, and the returned instance
                    // receives the clip as its idle.
                    EmotionAnimationController animator = ap.Avatar.EnableAnimationController<EmotionAnimationController>();
                    animator.SetIdle(frames[i]);
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.EndScrollView();
        }


        GUI.DragWindow();
    }

    /// <summary>
    /// Loads every listed holder and walks each clip's events, looking only at the five facial and
    /// eye function names. Expression events have their string parameter tested for emptiness and
    /// for presence in FacialExpressionSelector.expressions, and eye-direction events are tested
    /// for an empty parameter.
    /// </summary>
    private void VerifyAnimationEvent()
    {
        for (int i = 0; i < sequenceNames.Count; i++)
        {
            AnimationClipHolder sequence = ABManager.LoadAsset<AnimationClipHolder>(sequenceNames[i] + ".fbx");
            for (int j = 0; j < sequence.animationClips.Count; j++)
            {
                AnimationClip clip = sequence.animationClips[j];
                if (clip.events.IsNullOrEmpty()) continue;

                for (int k = 0; k < clip.events.Length; k++)
                {
                    string functionName = clip.events[k].functionName;
                    if (functionName != "OnChangeFacialExpression" && functionName != "OnLookAtCamera" &&
                        functionName != "OnChangeEyeDirection" && functionName != "OnChangeEyeExpression" &&
                        functionName != "OnLookAtCameraEyeOnly")
                    {
                        continue;
                    }

                    if (functionName == "OnChangeFacialExpression" || functionName == "OnChangeEyeExpression")
                    {
                        if (clip.events[k].stringParameter.IsNullOrEmpty())
                        {
                        }
                        else if (!FacialExpressionSelector.expressions.Contains(clip.events[k].stringParameter))
                        {
                        }
                    }
                    else if (functionName == "OnChangeEyeDirection" && clip.events[k].stringParameter.IsNullOrEmpty())
                    {
                    }
                }
            }
        }
    }
}
