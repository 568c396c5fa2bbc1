/*
 * Runs a test scene that builds a layered avatar and lets it be dressed, re-skinned,
 * palette-tested, animated to a beat and shown against loaded backgrounds. Start first brings up
 * the asset bundle manager and then calls CreateDefaultAvatar, which builds or reuses an avatar
 * under a shared root object. Most other methods act on that current avatar through Avatar and CI:
 * they change parts, palettes or skin tone and then call Apply(false) to rebuild it. The beat
 * provider in tb is shared by every dance controller under the root and by the background
 * animation, so tempo changes reach all of them. A traversal coroutine runs seam and palette
 * checks after each rebuild finishes and appends new findings to two text files, and the chosen
 * gender is kept in PlayerPrefs between runs.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System.Text;

public class AvatarTestPanel : PanelContext, IAvatarProvider
{
    /// <summary>
    /// Turns off the loading cover and status bar for this panel and publishes this object as the
    /// static instance; if more than one panel is constructed, the last one wins.
    /// </summary>
    public AvatarTestPanel() : base()
    {
        _useLoadingCover = false;
        _showStatusBar = false;

        instance = this;
    }
    /// <summary>
    /// Set only by the constructor and never cleared here.
    /// </summary>
    public static AvatarTestPanel instance = null;

    [SerializeField] private RawImage _layeredTexture;
    [SerializeField] private Slider _eyeDirectionScrollX;
    [SerializeField] private Slider _eyeDirectionScrollY;

    /// <summary>
    /// The avatar that Avatar, CI and every edit method act on; replaced by CreateDefaultAvatar and
    /// cleared by DeleteAvatar.
    /// </summary>
    private LayeredAvatar _avatar;
    private GameObject _background;
    /// <summary>
    /// Created lazily by GetRoot; every avatar holder hangs under it, which lets the dance methods
    /// reach all avatars with one search.
    /// </summary>
    private Transform rootTransform;
    public AudioClip metronom;
    /// <summary>
    /// Read only by OnGUI, where it decides whether the key help overlay is drawn.
    /// </summary>
    private bool showHelp;
    /// <summary>
    /// Holds the running part traversal so a new start or a stop can end it first.
    /// </summary>
    private Coroutine traverseCoroutine;
    /// <summary>
    /// Relative paths, so the result files are opened against the process working directory.
    /// </summary>
    private const string missingPaletteCheckResultFileName = "palette.tmp.txt";
    private const string seamErrorCheckResultFileName = "seam.tmp.txt";
    /// <summary>
    /// Cycling index into costumeList, advanced and wrapped by ChangeCostume.
    /// </summary>
    private int ci;
    
    public Texture LayeredTexture
    {
        // Reads mainTexture from the RawImage, while the setter writes its texture property.
        get { return _layeredTexture.mainTexture; }
        set
        {
            _layeredTexture.texture = value;
            // A null texture hides the image object and any other value shows it again.
            _layeredTexture.gameObject.SetActive (value != null);
        }
    }

    public float EyeDirectionX
    {
        get { return _eyeDirectionScrollX.value; }
        set { _eyeDirectionScrollX.value = value; }
    }

    public float EyeDirectionY
    {
        get { return _eyeDirectionScrollY.value; }
        set { _eyeDirectionScrollY.value = value; }
    }

    protected override void Awake ()
    {
        base.Awake ();
        // Forces the panel canvas to draw as a screen-space overlay on top of the 3D avatar view,
        // whatever the base setup chose.
        GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
    }

    /// <summary>
    /// Always reports the back press as handled and never invokes the given action, so the back
    /// button does nothing on this panel.
    /// </summary>
    public override bool OnHardwareBack (Action action = null)
    {
        return true;
    }

    protected override void OnAppearStart ()
    {
    }

    protected override void OnAppearFinish ()
    {
    }

    protected override void OnDisappearStart ()
    {
    }

    protected override void OnDisappearFinish ()
    {
    }

    protected override void OnCovered (bool keepActivity)
    {
    }

    protected override void OnUncoverStart (bool fromOpaqueFullScreen)
    {
    }

    protected override void OnUncoverFinish (bool fromOpaqueFullScreen)
    {
    }

    public void OnClickUpperTex()
    {
    }
    
    public void OnClickLowerTex ()
    {
    }

    public LayeredAvatar Avatar
    {
        get { return _avatar; }
    }

    public GameObject Bg
    {
        get { return _background; }
    }

    public AvatarComposeInfo CI
    {
        // Throws if no avatar exists yet, because it reads through Avatar without a null check.
        get { return Avatar.CI; }
    }

    /// <summary>
    /// CreateDefaultAvatar puts each new avatar inside its own holder object under the root, so the
    /// holder is destroyed along with the avatar; an avatar sitting directly under the root is
    /// destroyed on its own.
    /// </summary>
    private void DeleteAvatar ()
    {
        if (_avatar != null)
        {
            if (_avatar.transform.parent != GetRoot ())
                GameObject.Destroy(_avatar.transform.parent.gameObject);
            else
                GameObject.Destroy(_avatar.gameObject);
            _avatar = null;
        }
    }

    /// <summary>
    /// Unused assets are unloaded on every call, even when the gender does not change. When
    /// deleteCurrent is false the old avatar stays under the root, and a later switch back reuses
    /// it through the search in CreateDefaultAvatar.
    /// </summary>
    public void ChangeGender (Gender gender, bool deleteCurrent)
    {
        ResourceUnloadManager.UnloadUnusedAssets(true);

        if (gender != curGender)
        {
            curGender = gender;
            if (deleteCurrent)
                DeleteAvatar();

            CreateDefaultAvatar ();

            SaveLastGender(gender);
        }
    }

    private Gender LoadLastGender ()
    {
        // Defaults to the enum value 1 when nothing has been saved under lastGenderKey yet.
        return (Gender)PlayerPrefs.GetInt(lastGenderKey, 1);
    }

    private void SaveLastGender (Gender gender)
    {
        PlayerPrefs.SetInt(lastGenderKey, (int)gender );
    }
    
    private Transform GetRoot()
    {
        if (rootTransform == null)
        {
            // Built on first use and then cached, so every holder shares one scene root.
            GameObject empty = new GameObject ();
            empty.name = "Character Group";
            rootTransform = empty.transform;
        }
        return rootTransform;
    }

    /// <summary>
    /// Reuses the first avatar of the current gender already under the root and returns before any
    /// setup; the skin, parts, camera and look-at settings below apply only to a newly built
    /// avatar.
    /// </summary>
    public void CreateDefaultAvatar ()
    {
        foreach (var avatar in GetRoot ().GetComponentsInChildren<LayeredAvatar> ())
        {
            if (avatar.gender == curGender)
            {
                _avatar = avatar;
                
                
                return;
            }    
        }

        // The holder is named from the gender, for example "w_AvatarHolder", and DeleteAvatar
        // later destroys this holder.
        var avatarHolder = new GameObject (curGender.ToString() + "_AvatarHolder");
        avatarHolder.transform.parent = GetRoot ();

        _avatar = LayeredAvatar.Create (curGender, false);
        _avatar.transform.parent = avatarHolder.transform;

        if (_avatar.gender == Gender.w) {
            _avatar.SetSkinTone ("white");
        } else {
            _avatar.SetSkinTone ("normal");
        }

        // Shader settings come from the JSON text asset "ss_default", so the default asset bundles
        // must already be loaded, as Start makes sure before its first call.
        TextAsset aa = ABManager.LoadAsset ("ss_default") as TextAsset;
        _avatar.SetShaderSetting(JsonMapper.Deserialize<AvatarShaderSetting>(aa.text));

        if (curGender == Gender.w) {
            _avatar.SetPart (PartType.Face, "eyeball", "w_fdef");
            _avatar.SetPart (PartType.Face, "eyelid", "w_fdef");
            _avatar.SetPart (PartType.Face, "eyebrow", "w_fdef");
            _avatar.SetPart (PartType.Face, "lip", "w_fdef");
            _avatar.SetPart (PartType.Face, "nose", "w_fdef");

            _avatar.SetPart (PartType.Body, "fc", "w_fdef");
            _avatar.SetPart (PartType.Body, "hn", "w_def");
            _avatar.SetPart (PartType.Body, "hr", "w_a001");
            _avatar.SetPart (PartType.Body, "ub", "w_a001");
            _avatar.SetPart (PartType.Body, "lb", "w_a001");
            _avatar.SetPart (PartType.Body, "ft", "w_a001");
            _avatar.SetPart (PartType.Body, "er", "w_a001");
            // Skin entries use the "source=part" form that CheckAdditionalSkinPart builds from
            // file names, where the text after '=' is the part name.
            _avatar.SetPart (PartType.Skin, "slb", "w_a001=slb");
            _avatar.SetPart (PartType.Skin, "sft", "w_a001=sft");
        } else {
            _avatar.SetPart (PartType.Face, "eyeball", "m_fdef");
            _avatar.SetPart (PartType.Face, "eyelid", "m_fdef");
            _avatar.SetPart (PartType.Face, "eyebrow", "m_fdef");
            _avatar.SetPart (PartType.Face, "lip", "m_fdef");
            _avatar.SetPart (PartType.Face, "nose", "m_fdef");

            _avatar.SetPart (PartType.Body, "fc", "m_fdef");
            _avatar.SetPart (PartType.Body, "hn", "m_def");
            _avatar.SetPart (PartType.Body, "hr", "m_cr_hr_01");
            _avatar.SetPart (PartType.Body, "ub", "m_cm001t");
            _avatar.SetPart (PartType.Body, "lb", "m_cm001t");
            _avatar.SetPart (PartType.Body, "ft", "m_cr_sh_02");
        }

        // The part and skin calls above only record choices; this rebuild applies them before the
        // avatar is positioned and animated.
        _avatar.Apply (false);
        _avatar.gameObject.transform.position = Vector3.zero;
        _avatar.gameObject.transform.position = Vector3.zero;
        _avatar.gameObject.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

        // Starts the idle state so the new avatar does not wait for a dance clip list.
        _avatar.GetComponent<DanceAnimationController> ().SetIdle (null);

        _avatar.SetEyeLookAtTarget (Camera.main.transform);
        _avatar.IKLookAtWeight = EyeDirectionX;
        _avatar.ApplyRootMotion = false;
        
        if (curGender == Gender.w) {
            // The camera offset and the height its orbit script aims at depend on gender, 0.75 for
            // female and 0.8 for male.
            Camera.main.transform.localPosition = new Vector3 (0f, 0.75f, 21f); // woman recommanded
            Camera.main.GetComponent<AvatarTestCamera> ().targetHeight = 0.75f;
        } else {
            Camera.main.transform.localPosition = new Vector3 (0f, 0.8f, 23f); // man recommanded
            Camera.main.GetComponent<AvatarTestCamera> ().targetHeight = 0.8f;
        }
    }

    public void OnClickChangeUpper ()
    {
    }

    public void OnClickAlphaTestOn()
    {
    }

    public void OnClickAlphaTestOnHair()
    {
    }

    public void OnClickAlphaTestOff()
    {
    }

    public void OnClickDoubleSideOn()
    {
    }

    public void OnClickDoubleSideOff()
    {
    }

    
    



    /// <summary>
    /// A controller that reports no clip info is treated as stopped and gets a dance started;
    /// otherwise the dance is stopped.
    /// </summary>
    private void ToggleDance ()
    {
        var ac = Avatar.EnableAnimationController<DanceAnimationController>();

        if (ac.GetClipInfoCount() == 0)
            StartDance();
        else
            StopDance();
    }

    private void StartDance ()
    {
        Avatar.EnableAnimationController<DanceAnimationController>();
        // Clips are copied into a new list before shuffling so the loaded holder's list is not
        // reordered.
        var cliplist = ABManager.LoadAsset<AnimationClipHolder>("a_tellme.fbx");

        List<AnimationClip> clip = new List<AnimationClip>();

        for (int i = 0; i < cliplist.animationClips.Count; i++)
        {
            clip.Add(cliplist.animationClips[i]);
        }

        // The shared beat provider restarts at 126 BPM, and the background gets the same tempo
        // below so both stay in step.
        tb.Init(126);

        var lc = clip.Shuffle() as List<AnimationClip>;

        foreach (var ac in GetRoot().GetComponentsInChildren<DanceAnimationController>())
        {
            // Every avatar under the root gets the same shuffled clip order, not just the current
            // one.
            ac.Init(tb, null, lc);
        }

        if (Bg != null)
        {
            var ba = Bg.GetComponent<BackgroundAnimationController>();
            if (ba != null)
            {
                ba.SetBpm(126);
            }
        }
        
    }

    /// <summary>
    /// Passing a null clip list to each controller under the root stops the dance while keeping the
    /// same beat provider.
    /// </summary>
    private void StopDance ()
    {
        foreach (var ac in GetRoot().GetComponentsInChildren<DanceAnimationController>())
        {
            ac.Init(tb, null, null);
        }
        
    }

    public void OnClickChangeAnimation ()
    {
        StartDance();
    }

    public void OnClickChangeBPM()
    {
        // Random.Range with int arguments excludes the upper bound, so the new tempo is an integer
        // from 80 to 179, and the background is then synced to it.
        tb.BPM = UnityEngine.Random.Range(80, 180);
        
        if (Bg != null)
        {
            var ba = Bg.GetComponent<BackgroundAnimationController>();
            if (ba != null)
            {
                ba.SetBpm(tb.BPM);
            }
        }
    }

    /// <summary>
    /// Maps slider values around the centre, so 0.5 on both sliders gives a direction of (0, 0) and
    /// lower slider values give positive components.
    /// </summary>
    public void OnChangeEyeDirection ()
    {
        if (Avatar != null)
            Avatar.SetEyeDirection (new Vector2 (0.5f - EyeDirectionX, 0.5f - EyeDirectionY));
    }

    public void OnClickChangeSkinToWhite ()
    {
        var avatar = Avatar;
        avatar.SetSkinTone ("white");
        avatar.Apply (false);
    }

    public void OnClickChangeSkinToBlack ()
    {
        var avatar = Avatar;
        avatar.SetSkinTone ("black");
        avatar.Apply (false);
    }

    public void OnClickChangeSkinToNormal ()
    {
        var avatar = Avatar;
        avatar.SetSkinTone ("normal");
        avatar.Apply (false);
    }

    /// <summary>
    /// Runs as a coroutine: the asset manager must finish initialising and downloading the default
    /// bundles before any avatar is built, because avatar creation loads assets from them.
    /// </summary>
    private IEnumerator Start ()
    {
        ABManager.PreloadOption = ABManager.ABPreloadOption.Normal;
        ABManager.SetSourceAssetBundleURL ("http://localhost:22010/asset_bundle/");

        yield return ABManager.Initialize ();

        ABManager.ABLoadDefaultAssetBundlesOperation dd = ABManager.DownloadDefaultAssetBundles ();
        // Clearing isBlocked lets the download go ahead; the loop below then polls it once per
        // frame.
        dd.isBlocked = false;

        while (!dd.isDone)
        {
            HUDLog.Log ("<color=yellow>ABManager.DownloadDefaultAssetBundles()</color> at " + dd.GetCurStage () + " "+ dd.GetFinishedCountAtCurStage () + "/" +  dd.GetTotalCountAtCurStage());
            yield return 0;
            // The log is cleared right after each frame wait, so only the latest stage and count
            // show on screen.
            HUDLog.Clear ();
        }

        // Sets curGender directly and not through ChangeGender, so no unload happens here and the
        // saved value is not written back.
        curGender = LoadLastGender ();
        CreateDefaultAvatar ();

        // Centres both eye sliders so OnChangeEyeDirection maps them to a zero offset.
        EyeDirectionX = 0.5f;
        EyeDirectionY = 0.5f;

        Time.timeScale = 1f;
    }
    
    private void OnGUI ()
    {
        if (showHelp)
        {
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUILayout.BeginArea (new Rect (10, 70, 1000, 1200));
            GUILayout.Label ("F1 : Help On/Off");
            GUILayout.Label ("F2 : Refresh Lia Cache");
            GUILayout.Label ("F3/F4 : Position move");
            GUILayout.Label ("F5 : Normal Anim");
            GUILayout.Label ("Shift-F5 : Pose");
            GUILayout.Label ("F6 : Dance");
            GUILayout.Label ("F7 : Costume Making");
            GUILayout.Label ("Shift-F7 : Costume Batch Process");
            GUILayout.Label ("F8 : Back Ground");
            GUILayout.Label ("F9 : AnimSpeed original");
            GUILayout.Label ("F10 : AnimSpeedDown to 1 / 2");
            GUILayout.Label ("F11 : Save Back Ground Icon Image");
            GUILayout.Label ("F12 : Frame rate change");
            GUILayout.Label ("Shift-F12 : Metronome on/off");
            GUILayout.Label("/ : FrameRate to 60 (when VSync off)");
            GUILayout.Label("Shift + / : FrameRate to 30");
            GUILayout.Label(string.Empty);
            GUILayout.Label ("M : change gender to male");
            GUILayout.Label ("W : change gender to female (woman)");
            GUILayout.Label(string.Empty);
            GUILayout.Label ("S : Skintone");
            GUILayout.Label ("O : Open body part");
            GUILayout.Label ("Shift-O : Open face part");
            GUILayout.Label ("` : Change Facial Expression");
            GUILayout.Label ("C : Reset on Excel Costume Transfer");
            GUILayout.Label ("X : Not Reset on Excel Costume Transfer");
            GUILayout.Label("B : Apply Boots for check cutting plane");
            GUILayout.Label("N : Apply Lower Body for check cutting plane");
            GUILayout.Label ("L : Look At Camera On/Off");
            GUILayout.Label ("F : Rest Facial Expression On Change Clip On/Off");
            GUILayout.Label ("I : Set Costume Icon Avatar Pose Setting");
            GUILayout.Label ("R : Set Avatar Apply Root Motion On/Off");
            GUILayout.Label ("T : Screen Shot High Resolution");
            GUILayout.Label ("+ : Zoom Avatar");
            GUILayout.Label ("- : UnZoom Avatar");
            GUILayout.Label("Enter : Save Avatar Settings for World tour");
            GUILayout.Label("Shift-Enter : Load Avatar Settings for World tour");
            GUILayout.EndArea ();
        }
    }

    /// <summary>
    /// Builds a gender-prefixed wildcard, for example "w_f*" for female face parts and "w_*" for
    /// every other part type.
    /// </summary>
    public string GetFolderFilter(PartType partType)
    {
        if (partType == PartType.Face)
            return curGender.ToString() + "_f*";
        else
            return curGender.ToString() + "_*";
    }

    void Update ()
    {
    }

    /// <summary>
    /// The index goes straight into FacialExpressionSelector.expressions with no range check.
    /// </summary>
    private void ChangeExpression(int i)
    {
        Avatar.PlayFacialExpressionAnim(FacialExpressionSelector.expressions[i]);
    }
    
    /// <summary>
    /// Strips exactly one trailing '/' or '\\', so "a/b/" becomes "a/b" while "a/b//" only becomes
    /// "a/b/".
    /// </summary>
    private static string PathWithoutBackslash (string dir)
    {
        return dir.EndsWith ("\\") || dir.EndsWith ("/") ? dir.Substring (0, dir.Length - 1) : dir;
    }

    

    /// <summary>
    /// On start, any running traversal is stopped and fresh result lists are made, so duplicates
    /// are only filtered within one run. A timestamped separator line is appended to both result
    /// files before the new run begins.
    /// </summary>
    private void TraverseAllParts (bool start) {
        if (start) {
            if (traverseCoroutine != null)
                StopCoroutine (traverseCoroutine);
            var seamErrorCheckResult = new List<string> ();
            var missingPaletteCheckResult = new List<string> ();
            using (var sw = File.AppendText (seamErrorCheckResultFileName)) {
                sw.WriteLine ("---- " + DateTime.Now.ToUtcString ());
            }
            using (var sw = File.AppendText (missingPaletteCheckResultFileName)) {
                sw.WriteLine ("---- " + DateTime.Now.ToUtcString ());
            }
            traverseCoroutine = StartCoroutine (TraverseAllPartsCoroutine (seamErrorCheckResult, missingPaletteCheckResult));
        } else {
            if (traverseCoroutine != null)
                StopCoroutine (traverseCoroutine);
            traverseCoroutine = null;
        }
    }

    /// <summary>
    /// Loops until GoToNextBodyPartFile reports there is no next part. After each move it waits one
    /// frame and then waits until the avatar rebuild has finished, so the checks see the new parts
    /// and not the old mesh.
    /// </summary>
    private IEnumerator TraverseAllPartsCoroutine (List<string> seamErrorCheckResult, List<string> missingPaletteCheckResult) {
        while (true) {
            bool canGo = GoToNextBodyPartFile(FolderMoveDirection.Next, true, true);
            if (!canGo) break;
            yield return 0;
            while (Avatar.IsApplyOngoing()) {
                yield return 0;
            }
            SeamErrorCheck(seamErrorCheckResult);
            MissingPaletteCheck(missingPaletteCheckResult);
        }
    }

    /// <summary>
    /// For every part type, part and palette slot, it uses the compose info palette or falls back
    /// to the avatar default. Slots with no default are skipped, and a palette whose texture the
    /// palette manager cannot return is added once to the list.
    /// </summary>
    void MissingPaletteCheck (List<string> resultList) {
        int previousCount = resultList.Count;

        foreach (PartType type in Enum.GetValues(typeof(PartType))) {
            foreach (var pair in Avatar.CI.GetPart (type)) {
                var id = pair.Key;
                var paletteCount = Avatar.GetPartPaletteCount (type, id);
                for (int i = 0; i < paletteCount; ++i) {
                    var dflt = Avatar.GetDefaultPalette (type, id, i);
                    if (dflt == null) continue;
                    var palette = (CI.GetPalette(type, id, i) ?? dflt);
                    var palTex = LiaPaletteManager.instance.Get(palette);
                    if (palTex == null) {
                        resultList.AddUnique(palette);
                    }
                }
            }
        }

        // Only entries added during this call, from previousCount on, go to the file, so earlier
        // findings in the same run are not written twice.
        using (var sw = File.AppendText (missingPaletteCheckResultFileName)) {
            for (int i = previousCount; i < resultList.Count; ++i)
                sw.WriteLine (resultList[i]);
        }
    }
    
    /// <summary>
    /// Checks four seams, fc-ub, ub-lb, ub-hn and lb-ft, and records the parts on both sides of any
    /// failing seam. For example, an error only on lb-ft adds the current lb and ft part names; ub
    /// is added when any of the three seams touching it fails.
    /// </summary>
    void SeamErrorCheck (List<string> resultList) {
        int previousCount = resultList.Count;
        bool fc = Avatar.GetSeamErrorVertCount ("fc", "ub").HasError ();
        bool ub = Avatar.GetSeamErrorVertCount ("ub", "lb").HasError ();
        bool hn = Avatar.GetSeamErrorVertCount ("ub", "hn").HasError ();
        bool ft = Avatar.GetSeamErrorVertCount ("lb", "ft").HasError ();
        if (fc) resultList.AddUnique (Avatar.CI.GetPart (PartType.Body, "fc"));
        if (fc || ub || hn) resultList.AddUnique (Avatar.CI.GetPart (PartType.Body, "ub"));
        if (hn) resultList.AddUnique (Avatar.CI.GetPart (PartType.Body, "hn"));
        if (ub || ft) resultList.AddUnique (Avatar.CI.GetPart (PartType.Body, "lb"));
        if (ft) resultList.AddUnique (Avatar.CI.GetPart (PartType.Body, "ft"));

        // Like the palette check, only the names that were new in this call are appended.
        using (var sw = File.AppendText (seamErrorCheckResultFileName)) {
            for (int i = previousCount; i < resultList.Count; ++i)
                sw.WriteLine (resultList[i]);
        }
    }

    private bool GoToNextBodyPartFile (FolderMoveDirection dir, bool removeNotEssentialPart, bool showLog = false)
    {
        return false;
    }

    private string GetSkinRefPath ()
    {
        return "Assets/_assetBundle/ref_skin/";
    }

    /// <summary>
    /// Only accepts a file inside a folder whose name ends in "ref_skin" and whose name contains
    /// '#'; the tone is the text before the first '#', so "white#01.png" gives "white".
    /// </summary>
    private void SetSkintone(FileSelector.Status status, string path)
    {
        if (status != FileSelector.Status.OK)
            return;

        var folderName = Path.GetDirectoryName(path);
        if (!folderName.EndsWith ("ref_skin"))
            return;
        var pathName = Path.GetFileNameWithoutExtension(path);
        int sharp = pathName.IndexOf ('#');
        if (sharp < 0)
            return;

        var skinTone = pathName.Substring(0, sharp);

        var avatar = Avatar;

        avatar.SetSkinTone(skinTone);
        avatar.Apply(false);
    }

    private void SetPart(PartType partType, string partName, FileSelector.Status status, string path)
    {
        if (status != FileSelector.Status.OK)
            return;

        // The part source is the file name without folder or extension.
        var pathName = Path.GetFileNameWithoutExtension(path);

        var avatar = Avatar;
        
        avatar.SetPart (partType, partName, pathName);
        avatar.Apply (false);
    }

    private void RemoveBodyPart(string partName)
    {
        var avatar = Avatar;

        avatar.RemovePart(PartType.Body, partName);
        avatar.Apply(false);
    }

    /// <summary>
    /// Clears all body and skin parts and then puts back only the gender's base "fc" part, for
    /// example "w_fdef", before rebuilding.
    /// </summary>
    private void RemoveAllPart()
    {
        Avatar.CI.RemovePart(PartType.Body);
        Avatar.CI.RemovePart(PartType.Skin);

        Avatar.CI.SetPart(PartType.Body, "fc", Avatar.gender.ToString() + "_fdef", false);

        Avatar.Apply(false);
    }

    public class Test
    {
        public RewardType a;
        public int b;
    }

    public class Test2
    {
        public Gender gender;
    }

    private void SetBodyPart (FileSelector.Status status, string path, List<string> partNames)
    {
        
    }

    /// <summary>
    /// Scans the "hd" folder beside the given path for .txt or .prefab files whose names contain
    /// '='. Names containing "%meta" are skipped, and the part name is the text after the last '=',
    /// so "w_a001=slb" sets skin part "slb". It does not call Apply, so the caller must rebuild.
    /// </summary>
    private void CheckAdditionalSkinPart (string path)
    {
        var avatar = Avatar;
        var path2 = Path.GetDirectoryName(path) + "/hd";

        DirectoryInfo dirInfo = new DirectoryInfo (path2);
        var fileInfo = dirInfo.GetFiles ("*=*.*");

        foreach (var info in fileInfo)
        {
            var ext = Path.GetExtension (info.Name);

            if (ext != ".txt" && ext != ".prefab")
                continue;

            var fileName = Path.GetFileNameWithoutExtension (info.Name);
            if (fileName.Contains ("%meta"))
                continue;

            var equalIdx = fileName.LastIndexOf ("=");
            var partName = fileName.Substring (equalIdx + 1);

            avatar.SetPart (PartType.Skin, partName, fileName);
        }
    }

    /// <summary>
    /// The same file name is used as the source for all five face sub-parts, so they always change
    /// together.
    /// </summary>
    private void SetFacePart(FileSelector.Status status, string path)
    {
        if (status != FileSelector.Status.OK)
            return;

        var pathName = Path.GetFileNameWithoutExtension(path);

        var avatar = Avatar;
        avatar.SetPart(PartType.Face, "eyeball", pathName);
        avatar.SetPart(PartType.Face, "eyelid", pathName);
        avatar.SetPart(PartType.Face, "eyebrow", pathName);
        avatar.SetPart(PartType.Face, "lip", pathName);
        avatar.SetPart(PartType.Face, "nose", pathName);
        avatar.Apply(false);
    }

    /// <summary>
    /// The background object is named after the file without its extension, which lets a repeat
    /// pick of the same file return early instead of reloading it.
    /// </summary>
    private void SetBackground(FileSelector.Status status, string path)
    {
        if (status != FileSelector.Status.OK)
            return;

        var pathName = Path.GetFileNameWithoutExtension(path);

        if (_background != null)
        {
            if (_background.name == pathName)
                return; // don't need to load same bg

            GameObject.Destroy(_background);
        }

        // The asset is looked up by file name with its extension, while the object name drops the
        // extension.
        _background = Instantiate(ABManager.LoadAsset(Path.GetFileName(path), typeof(GameObject))) as GameObject;
        _background.transform.localPosition = Vector3.zero;
        _background.name = pathName;

        // A background that carries its own camera animation is parented under the main camera,
        // keeping its local transform, so it moves with the view.
        if (_background.GetComponentInChildren<BG_CameraAnimation>() != null)
        {
            var cameraParent = Camera.main.transform;

            if (cameraParent != null)
            {
                Util.SetParentPreservingLocalTransform(_background.transform, cameraParent);
            }
        }
        
        // Cameras inside the background prefab are switched off so only the main camera renders
        // the scene.
        foreach (var cam in _background.GetComponentsInChildren<Camera>())
        {
            cam.enabled = false;
        }
    }

    /// <summary>
    /// Applies costumeList[ci] and then advances ci, wrapping to 0 after the last entry, so
    /// repeated calls cycle through the list.
    /// </summary>
    private void ChangeCostume()
    {
        Avatar.SetCostume(costumeList[ci], false);
        Avatar.Apply(false);

        ci++;
        if (ci >= costumeList.Length)
            ci = 0;
    }
    
    private IEnumerator SaveCostume()
    {
        if (Bg == null)
            yield break;
        
        yield return 0;
    }
    
    private string GetBgName()
    {
        if (Bg != null)
            return Bg.name;
        return null;
    }

    /// <summary>
    /// Static, so the palette test turn is shared by all panel instances and survives avatar
    /// changes.
    /// </summary>
    static int paletteTestTurn = 0;
    private List<string> predefinedPalette = new List<string>
    {
        "@w_cm104c_ub#4p_MediumSeaGreen",
        "@w_k077p_ub#0p_Lust",
        "@w_k038r_ub#0p_YankeesBlue",
        "@w_k007a_lb#0p_Gray",
        "@w_cm069c_lb_01#3p_CarminePink",
        "@w_k149_ub#0p_PaleTurquoise",
        "@w_k036d_upper#0p_YankeesBlue",
        "@w_k145_lb01#1p_PaleMagenta",
    };
    private List<string> extraTestPalette = new List<string>
    {
        null,
        "@m_cm015c_ub#3p_RaisinBlack",
        "@w_k143_lb01#0p_White",
    };

    /// <summary>
    /// Turn 0 clears each body and skin part's palettes and fills slot i from predefinedPalette[i],
    /// stopping at the shorter of the slot count and that list's 8 entries. Turns 1 and 2 put
    /// extraTestPalette[turn] in every slot, and the turn then wraps after 2 because
    /// extraTestPalette has 3 entries, so its null entry at index 0 is never written.
    /// </summary>
    private void AssignPredefinedPaletteForDebugging ()
    {
        if (paletteTestTurn == 0) {
            foreach (var type in new List<PartType> {PartType.Body, PartType.Skin}) {
                foreach (var pair in CI.GetPart (type)) {
                    var id = pair.Key;
                    CI.RemovePalette (type, id);
                    var paletteCount = Avatar.GetPartPaletteCount (type, id);
                    for (int i = 0; i < paletteCount; ++i) {
                        if (i >= predefinedPalette.Count) break;
                        CI.SetPalette (type, id, i, predefinedPalette[i]);
                    }
                }
            }
        } else {
            var list = new List<PartType>();
            list.Add(PartType.Body);
            list.Add(PartType.Skin);

            foreach (var type in list) {
                foreach (var pair in CI.GetPart (type)) {
                    var id = pair.Key;
                    CI.RemovePalette (type, id);
                    var paletteCount = Avatar.GetPartPaletteCount (type, id);
                    for (int i = 0; i < paletteCount; ++i) {
                        CI.SetPalette (type, id, i, extraTestPalette[paletteTestTurn]);
                    }
                }
            }
        }
        Avatar.Apply (false);

        ++paletteTestTurn;
        if (paletteTestTurn >= extraTestPalette.Count)
            paletteTestTurn = 0;
    }

    private void ChangeLookAtCameraFlag ()
    {
        Avatar.IKLookAt = !Avatar.IKLookAt;
    }

    private void ChangeResetFacialExpressionFlag()
    {
        // Each controller's flag is flipped on its own, so if the two ever differ they stay
        // opposite after every toggle.
        Avatar.GetComponent<DanceAnimationController>().resetOnChangeClip = !Avatar.GetComponent<DanceAnimationController>().resetOnChangeClip;
        Avatar.GetComponent<EmotionAnimationController>().resetOnChangeClip = !Avatar.GetComponent<EmotionAnimationController>().resetOnChangeClip;
    }

    readonly string costumePath = "Assets/_assetBundle/interior/";

    string[] costumeList = new string[] { };

    /// <summary>
    /// Finds the current part's position in testSources and starts searching just after it,
    /// wrapping around. With the female testBoots list and "w_cm025a" worn, the search starts at
    /// index 2 and picks "w_g007". Only entries starting with the gender name are used; if none
    /// match, nothing changes. If the current part is not in the list, the search starts at index
    /// 0.
    /// </summary>
    void ApplyBoots (string partName, List<string> testSources) {
        var curBoots = Avatar.CI.GetPart (PartType.Body, partName);
        var bootsIdx = 0;

        for (; bootsIdx < testSources.Count; ++bootsIdx) {
            if (testSources[bootsIdx] == curBoots) break;
        }

        bootsIdx++;
        if (bootsIdx >= testSources.Count) bootsIdx = 0;

        for (int i = 0; i < testSources.Count; ++i) {
            var idx = (i + bootsIdx) % testSources.Count;
            if (testSources[idx].StartsWith(curGender.ToString())) {
                Avatar.SetPart (PartType.Body, partName, testSources[idx]);
                Avatar.Apply (false);
                break;
            }
        }
    }

    string GetServerPath () {
        // Takes dataPath three directory levels up and appends the server data folder; it is the
        // default directory returned by GetLastCISaveDirectory.
        return Path.GetDirectoryName (Path.GetDirectoryName(Path.GetDirectoryName (UnityEngine.Application.dataPath))) + "/QuizServer/game_data/avatar";
    }

    /// <summary>
    /// PlayerPrefs keys for the last save directory and file name; the file name defaults to
    /// "stage1-1".
    /// </summary>
    const string CISaveDirKey = "CISD:";
    const string CISaveFileKey = "CISF:";

    string GetLastCISaveDirectory () {
        return PlayerPrefs.GetString (CISaveDirKey, GetServerPath());
    }

    void SaveLastCISaveDirectory(string dir) {
        PlayerPrefs.SetString (CISaveDirKey, dir);
    }
    string GetLastCISaveFileName() {
        return PlayerPrefs.GetString (CISaveFileKey, "stage1-1");
    }

    void SaveLastCISaveFileName (string filename) {
        PlayerPrefs.SetString (CISaveFileKey, filename);
    }

    void SaveComposeInfo ()
    {
    }

    void LoadComposeInfo ()
    {
    }
    
    /// <summary>
    /// Runs only when the app regains focus. It reads a costume name from the first line of a
    /// temporary file in the working directory and switches gender when the name's first letter
    /// calls for it. The costume is reset first only if resetCostumeOnExcelTransfer is set, and the
    /// avatar is rebuilt only when SetCostume succeeds. The file is deleted in every case once it
    /// exists, so each file is used at most once.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
            return;

        const string costumeTempPath = "__costume__.tmp.txt";
        if (File.Exists(costumeTempPath))
        {
            var lines = File.ReadAllLines(costumeTempPath);
            if (lines.Length > 0)
            {
                var costumeName = Path.GetFileNameWithoutExtension(lines[0]);
                if (costumeName.ToLower().StartsWith("m") && curGender == Gender.w)
                {
                    ChangeGender(Gender.m, true);
                }
                else if (costumeName.ToLower().StartsWith("w") && curGender == default(Gender))
                {
                    ChangeGender(Gender.w, true);
                }

                if (resetCostumeOnExcelTransfer)
                {
                    Avatar.ResetCostume();
                    CI.ResetAll();
                }
                var res = Avatar.SetCostume(costumeName, false);
                if (res)
                {
                    Avatar.Apply(false);
                }
            }
            File.Delete(costumeTempPath);
        }
    }

    public static void ResetLastFileOpenInfo()
    {
        FileSelector.ResetLastFile();
    }

    /// <summary>
    /// PlayerPrefs key for the gender read by LoadLastGender and written by SaveLastGender.
    /// </summary>
    private string lastGenderKey = "_lgP_";
    
    /// <summary>
    /// Compared by ChangeGender, so a switch to the gender already set does nothing beyond the
    /// asset unload.
    /// </summary>
    private Gender curGender = Gender.w;
    
    private TestBeatProvider tb = new TestBeatProvider();
    
    /// <summary>
    /// Read by OnApplicationFocus to decide whether the costume and compose info are cleared before
    /// a costume from the temporary file is applied.
    /// </summary>
    bool resetCostumeOnExcelTransfer = false;
    
    /// <summary>
    /// Candidate sources for ApplyBoots, mixing both genders; the gender prefix decides which ones
    /// the current avatar can use.
    /// </summary>
    List<string> testBoots = new List<string> { "w_cm002o", "w_cm025a", "w_g007", "m_cm016r", "m_cm017a" };
    
    List<string> testLBs = new List<string> { "w_cm005h", "w_cm017k", "m_cm001t", "m_cm005s", "m_cm012p" };

    void DoScreenShot ()
    {
    }
}
