/*
 * Shows two IMGUI windows for previewing dance clips on the avatar of an IAvatarProvider. Show
 * toggles NormalAnimSelector if it is open, creates or reuses a hidden host object, lists dance
 * sequences found on disk and enables the avatar's DanceAnimationController. The sequence window
 * sets BPM, sync mode and preference and picks a sequence. The clip window loads that sequence's
 * AnimationClipHolder and restarts the controller with a new TestBeatProvider for all clips, a
 * shuffled copy or a single clip. OnClose runs the optional callback and destroys the component.
 */
using UnityEngine;
using System.Collections.Generic;

public class DanceSelector : MonoBehaviour
{
	/// <summary>
	/// Host object kept between openings; only the component is destroyed on close.
	/// </summary>
	private static GameObject updater = null;

    public delegate void SelectDanceFunction();
    public SelectDanceFunction Callback = null;

    public static bool IsOpen()
    {
        // Open while the component exists on the host, regardless of the open flag.
        return updater != null && updater.GetComponent<DanceSelector>() != null;
    }

    public static void Toggle(IAvatarProvider ap, SelectDanceFunction Callback = null)
    {
        if (!IsOpen())
            Show(ap, Callback);
        else
            updater.GetComponent<DanceSelector>().OnClose();
    }

    public static void Show(IAvatarProvider ap, SelectDanceFunction Callback = null)
    {
        // Toggles NormalAnimSelector while it is open, before this selector is shown.
        if(NormalAnimSelector.IsOpen())
        {
            NormalAnimSelector.Toggle(null, null);
        }

        if (updater == null)
        {
            updater = new GameObject("Dance Selector");
            updater.AddComponent<FS_Cleanup>();
            updater.hideFlags = HideFlags.HideAndDontSave;
        }

        var selector = updater.GetComponent<DanceSelector>();
        if (selector == null)
            selector = updater.AddComponent<DanceSelector>();

        // Reopening reuses an existing component and resets the callback, provider and selected
        // sequence.
        selector.Callback = Callback;
        selector.open = true;
        selector.ap = ap;
        selector.selectedSequenceName = null;

        selector.FillAllSequenceList();

        ap.Avatar.EnableAnimationController<DanceAnimationController>();
    }

    public bool open { get; private set; }
    private Vector2 sequenceScrollPosition = new Vector2 ();
    private Vector2 clipScrollPosition = new Vector2 ();
    IAvatarProvider ap = null;

	public static Rect sequenceSelectorWindowDimensions = new Rect (0, 60, 220, 500);

	public static Rect clipSelectorWindowDimensions = new Rect (0, 570, 220, 300);

    private List<string> sequenceNames;
    private string selectedSequenceName = null;

    /// <summary>
    /// Slider value in BPM, starting at 128 and pushed to the beat provider and background each
    /// time the window draws.
    /// </summary>
    float bpm = defaultBpm;
    const int defaultBpm = 128;
    
    readonly string clipHolderPrefix = "a_";

    /// <summary>
    /// Scans only a folder named Dance directly under Assets/_assetBundle/, recursively, for .fbx
    /// files whose names start with a_, and keeps their names without extension, sorted. The path
    /// is relative to the process working directory.
    /// </summary>
    void FillAllSequenceList()
    {
        sequenceNames = new List<string>();

		var directories = System.IO.Directory.GetDirectories ("Assets/_assetBundle/");
		foreach(var directory in directories)
		{
			var folderName = new System.IO.DirectoryInfo (directory).Name;
			if (folderName != "Dance")
				continue;

			var files = System.IO.Directory.GetFiles (directory, "*", System.IO.SearchOption.AllDirectories);
			foreach (string file in files)
			{
				if (file.EndsWith (".meta"))
					continue;

				if (!file.EndsWith (".fbx"))
					continue;

				var tailNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension (file);
				if (tailNameWithoutExt.StartsWith (clipHolderPrefix))
				{
					sequenceNames.Add (tailNameWithoutExt);
				}
			}
		}
        
        sequenceNames.Sort();
    }

    /// <summary>
    /// Equals and Minus resize the clip window by 20 pixels per press; these keys work while the
    /// component exists, even when open is false.
    /// </summary>
    void Update()
    {
        if (open && Input.GetKeyDown(KeyCode.Escape))
            OnClose();

        if (Input.GetKeyDown(KeyCode.Equals))
        {
            clipSelectorWindowDimensions.height += 20;
        }
        if (Input.GetKeyDown(KeyCode.Minus))
        {
            clipSelectorWindowDimensions.height -= 20;
        }
    }

    void OnGUI()
    {
        if (!open)
            return;

        sequenceSelectorWindowDimensions = GUI.Window(3112, sequenceSelectorWindowDimensions, DrawSequenceSelector, "Select Dance");
        // Distinct window IDs 3112 and 8011 keep the two windows apart.
        clipSelectorWindowDimensions = GUI.Window(8011, clipSelectorWindowDimensions, DrawClipSelector, "Select Clip No. " + selectedSequenceName ?? string.Empty);
    }

    /// <summary>
    /// Every close, by button or Escape, notifies the caller before the component is destroyed.
    /// </summary>
    public void OnClose()
    {
        if (Callback != null)
            Callback();

        open = false;
        DestroyImmediate(this);
    }

	private static GUIStyle _titleStyle;
	public static GUIStyle titleStyle
	{
		get
		{
			if(_titleStyle == null)
			{
				// Falls back to the skin's label style, and assigning null restores that fallback.
				_titleStyle = GUI.skin.label;
			}
			return _titleStyle;
		}

		set
		{
			_titleStyle = value;
			if (_titleStyle == null)
				_titleStyle = GUI.skin.label;
		}
	}

    void DrawSequenceSelector(int ID)
    {
		// Expects the avatar to carry DanceAnimationController, which Show enables.
		var danceController = ap.Avatar.GetComponent<DanceAnimationController> ();

        if (GUILayout.Button("Close"))
        {
            OnClose();
        }

        GUILayout.BeginHorizontal ();
        GUILayout.Label (string.Format("BPM : {0:#.0}", bpm));

        if (GUILayout.Button("Reset BPM"))
            bpm = defaultBpm;

        GUILayout.EndHorizontal ();

        // Range 60 to 240 BPM.
        bpm = GUILayout.HorizontalSlider(bpm, 60, 240);

        // apply
        var bp = danceController.GetBeatProvider();
        // A provider is present only after a clip button called Init; its BPM is overwritten with
        // the slider value on every draw, so changes apply live.
        if (bp != null)
        {
            (bp as TestBeatProvider).BPM = bpm;
        }

        // apply
        if (ap.Bg != null)
        {
            var bgController = ap.Bg.GetComponent<BackgroundAnimationController>();
            if (bgController != null)
            {
                bgController.SetBpm (bpm);
            }
        }

        GUILayout.Label ("SyncMode");
        GUILayout.BeginHorizontal ();
        if (GUILayout.Button("Sync"))
            danceController.SetSyncMode(DanceSyncMode.ForceSync);
        if (GUILayout.Button("Flex"))
            danceController.SetSyncMode(DanceSyncMode.Flexible);
        GUILayout.EndHorizontal ();

        GUILayout.Label ("SyncPreference");
        GUILayout.BeginHorizontal ();
        if (GUILayout.Button("Slower"))
            danceController.SetSyncPreference(DanceSyncPreference.Slower);
        if (GUILayout.Button("Mid"))
            danceController.SetSyncPreference(DanceSyncPreference.Mid);
        if (GUILayout.Button("Faster"))
            danceController.SetSyncPreference(DanceSyncPreference.Faster);
        GUILayout.EndHorizontal ();

        // apply
        var clipInfo = danceController.GetCurrentClipInfo();
        if(clipInfo != null)
        {
            GUILayout.Label (string.Format("Adjusted BPM : {0:#.0}", clipInfo.GetBpm()));
        }

        GUILayout.Label(" ");

        sequenceScrollPosition = GUILayout.BeginScrollView(sequenceScrollPosition);
        {
            int count = 1;
            // One column whose buttons fill the window width less 60 pixels of padding.
            var width = (sequenceSelectorWindowDimensions.width - 30 - 30) / count;
            GUILayout.BeginHorizontal();
            for (int i = 0; i < sequenceNames.Count; ++i)
            {
                // Starts a new row every count buttons; with count 1 each sequence gets its own
                // row.
                if(i % count == 0 && i != 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }

                GUI.skin.button.alignment = TextAnchor.MiddleLeft;
                if (GUILayout.Button(sequenceNames[i], GUILayout.Width(width)))
                {
                    selectedSequenceName = sequenceNames[i];
                }
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.EndScrollView();

        GUI.DragWindow();
    }

    void DrawClipSelector(int ID)
	{
		var count = 4;
		// Four columns sized from the sequence window's width less 58 pixels.
		var width = (sequenceSelectorWindowDimensions.width - 30 - 28) / count;

        if(selectedSequenceName != null)
        {
			// Loads the holder by sequence name plus .fbx through ABManager on every draw while a
			// sequence is selected.
			AnimationClipHolder acHolder = ABManager.LoadAsset<AnimationClipHolder>(selectedSequenceName + ".fbx");
            
			var list = acHolder.animationClips;

            if (GUILayout.Button("All Random"))
            {
                // Shuffles a copy so the holder's own list keeps its order; the result is cast
                // back to a List.
                var il = new List<AnimationClip> ();
                il.AddRange (list);

                ap.Avatar.GetComponent<DanceAnimationController>().Init(new TestBeatProvider(bpm), null, il.Shuffle(false) as List<AnimationClip>);
            }

            if(GUILayout.Button("Sequential"))
            {
                // Passes the holder's list itself, in stored order.
                ap.Avatar.GetComponent<DanceAnimationController>().Init(new TestBeatProvider(bpm), null, list);
            }

			clipScrollPosition = GUILayout.BeginScrollView (clipScrollPosition);
            {
				GUILayout.BeginHorizontal ();
				for(int i = 0; i < list.Count; ++i)
				{
					if(i % count == 0 && i != 0)
					{
						GUILayout.EndHorizontal();
						GUILayout.BeginHorizontal ();
					}

					if(GUILayout.Button(list[i].name, GUILayout.Width(width)))
					{
                        // Each Init gets a new TestBeatProvider, so the measure count restarts at
                        // 0 with the current slider BPM.
                        var dc = ap.Avatar.GetComponent<DanceAnimationController>();
                        var bp = new TestBeatProvider(bpm);
                        var subList = new List<AnimationClip>();
                        subList.Add(list[i]);
						dc.Init(bp, null, subList);
                        
                    }
				}
				GUILayout.EndHorizontal();
			}
            GUILayout.EndScrollView ();
        }

        GUI.DragWindow();
    }
}
