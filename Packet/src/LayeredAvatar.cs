/*
 * Builds a costume-swappable character on one skeleton: body parts are meshes taken out of part
 * prefabs and grafted onto it, and each material's texture is composed from layered sources.
 * Callers edit the compose info through SetPart, SetPalette, SetFacialExpression and the costume
 * stack, then call Apply. Apply clones that info and runs one coroutine that loads bundles,
 * instantiates prefabs, composes textures, swaps meshes, cuts them along stored planes and
 * refreshes shaders and the cached material lists. A new Apply stops the one in progress, so only
 * one runs at a time. Per-frame hooks keep gaze, render order, hand and arm layers, arm clamps and
 * physics damping in step with the worn parts, and the blink and talking coroutines call Apply
 * themselves to switch facial textures.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/// <summary>
/// Create builds it from a per-gender template prefab. It reads SpringManager, Animator,
/// EmotionAnimationController and AvatarFootDistanceLimiter from its own GameObject, so the
/// template must carry them for the paths that use them.
/// </summary>
public class LayeredAvatar : MonoBehaviour
{

    /// <summary>
    /// Template prefabs cached per gender and shared by every instance. Each stays null until
    /// GetEmptyPrefab first asks for that gender.
    /// </summary>
    private static GameObject m_empty = null;
    private static GameObject w_empty = null;
    /// <summary>
    /// Instantiates the template for the gender and returns its LayeredAvatar component, so the
    /// template must carry this component. preventNaked is set on the new instance before it is
    /// returned, so later CheckNaked calls on it honour the caller's choice.
    /// </summary>
    public static LayeredAvatar Create(Gender gender, bool preventNaked = true)
    {
        GameObject obj = (GameObject)GameObject.Instantiate(GetEmptyPrefab(gender));
        LayeredAvatar composer = obj.GetComponent<LayeredAvatar>();
        composer.preventNaked = preventNaked;
        return composer;
    }
    /// <summary>
    /// Holds the costumes worn by this avatar and is built with a reference back to this instance.
    /// Every costume method below only delegates to it.
    /// </summary>
    private CostumeStack costumeStack;

    /// <summary>
    /// Loads the template through ABManager.LoadAsset on first request and keeps it in the static
    /// field. A load that is not a GameObject casts to null, and ?? treats the stored null as
    /// missing, so the next call tries again. Any gender other than w and m returns null.
    /// </summary>
    private static GameObject GetEmptyPrefab(Gender gender)
    {
        switch(gender){
        case Gender.w:
            return w_empty = w_empty ?? (ABManager.LoadAsset("w_empty") as GameObject);
        case Gender.m:
            return m_empty = m_empty ?? (ABManager.LoadAsset("m_empty") as GameObject);
        }
        return null;
    }

    /// <summary>
    /// Overrides for IsTwoSided. ForceTwoSided keeps at most one of the two true, and
    /// ForceTwoSidedRelease clears both. While both are false, the LIA metadata's twoSided flag
    /// decides.
    /// </summary>
    private bool forceTwoSided = false;
    private bool forceOneSided = false;

    /// <summary>
    /// Creates the costume stack when the object is constructed, so it exists before Awake and
    /// before any costume call.
    /// </summary>
    public LayeredAvatar()
    {
        costumeStack = new CostumeStack(this);
    }

    /// <summary>
    /// Tells RenderTexturePool that this avatar is being destroyed. The pool was handed this
    /// avatar's renderers in SetTextureEx when composed textures were bound.
    /// </summary>
    void OnDestroy(){
        RenderTexturePool.OnDestroyAvatar(this);
    }

    /// <summary>
    /// Current gaze offset fed to ApplyEyeDirection. UpdateEyeLookAt keeps x within -0.5..0.5 and y
    /// within -0.1..0.2. Zero centres the eyes.
    /// </summary>
    private Vector2 eyeDirection;

    /// <summary>
    /// The fc part's material instance whose eyeball texture slots ApplyEyeDirection moves.
    /// UpdateTextureAndMorph sets it, and it stays null until a face texture has been bound.
    /// </summary>
    private Material faceMaterial;

    /// <summary>
    /// Tile and offset of each eye layer as returned by GetTextureTileAndOffset. ApplyEyeDirection
    /// reads x,y as the base offset and z,w as the scale, so the gaze shift is proportional to the
    /// layer's tile size.
    /// </summary>
    public Vector4 eyeballCoord;
    public Vector4 eyeballshCoord;
    public Vector4 eyeballhlCoord;

    public MorphInfo morph;
    /// <summary>
    /// Fetched in Awake. Jiggle chains are registered with it and removed from it, and collider
    /// adjustments after each apply go through it.
    /// </summary>
    public SpringManager springManager;
    public Gender gender;

    /// <summary>
    /// When true, CheckGrabHand zeroes all four hand and arm layers every frame and clears both arm
    /// clamps, whatever the worn parts carry.
    /// </summary>
    public bool forceNoneGrabHand = false;

    public bool IsInit
    {
        get;
        set;
    }

    public bool IsMainAvatar
    {
        get;
        set;
    }

    public bool IsNeedToReload
    {
        get;
        set;
    }

    public AvatarDataHolder AvatarDataHolder
    {
        get;
        set;
    }
   
    /// <summary>
    /// Target shared by the eye gaze in UpdateEyeLookAt and the Animator look-at in OnAnimatorIK.
    /// While it is null, both do nothing.
    /// </summary>
    private Transform lookAt;

    /// <summary>
    /// Serialized toon shader parameters. InitShaderValues overwrites all of them except
    /// _HasMultiRim in Awake, so inspector values for the rest do not last. UpdateShaderParams
    /// writes them to a part's materials when its shader or palette changes, and the property
    /// setters below write them to the cached materials at once.
    /// </summary>
    [SerializeField]
    private Color _Color;

    [SerializeField]
    private Color _HColor;

    [SerializeField]
    private Color _SColor;

    [SerializeField]
    private float _RampThreshold;

    [SerializeField]
    private float _RampSmooth;

    [SerializeField]
    private Color _TCP2_AMBIENT_RIGHT;
    [SerializeField]
    private Color _TCP2_AMBIENT_LEFT;
    [SerializeField]
    private Color _TCP2_AMBIENT_TOP;
    [SerializeField]
    private Color _TCP2_AMBIENT_BOTTOM;
    [SerializeField]
    private Color _TCP2_AMBIENT_FRONT;
    [SerializeField]
    private Color _TCP2_AMBIENT_BACK;

    [SerializeField]
    private bool _HasRim;
    [SerializeField]
    private bool _HasMultiRim;
    [SerializeField]
    private Color _RimColor;
    [SerializeField]
    private float _RimMin;
    [SerializeField]
    private float _RimMax;
    /// <summary>
    /// Depth test for alpha-test materials, applied in UpdateShader. Parts whose renderer name
    /// contains _forTattoo get ZTest.Off there instead.
    /// </summary>
    [SerializeField]
    private ZTest _ZTest;
    /// <summary>
    /// Set by changes that need a different shader variant rather than a new parameter value: rim
    /// flags, two-sided overrides and forced shader names. LateUpdate calls UpdateShaderIfDirty,
    /// which rebuilds every renderer's shaders and clears the flag.
    /// </summary>
    private bool isShaderDirty = false;

    /// <summary>
    /// The rim flags choose a shader variant in GetShader, so a change only marks shaders dirty.
    /// The rebuild happens in the next LateUpdate, and the same value set twice does nothing.
    /// </summary>
    public bool hasRim
    {
        get { return _HasRim; }
        set
        {
            if (this._HasRim != value)
            {
                this._HasRim = value;
                this.isShaderDirty = true;
            }
        }
    }

    public bool hasMultiRim
    {
        get { return _HasMultiRim; }
        set
        {
            if (this._HasMultiRim != value)
            {
                this._HasMultiRim = value;
                this.isShaderDirty = true;
            }
        }
    }

    /// <summary>
    /// Color and float setters skip values equal to the current one and write straight into
    /// cachedMaterials, the snapshot taken at the end of ApplyTextureChanges. Materials created
    /// later get the stored field value from UpdateShaderParams instead.
    /// </summary>
    public Color color
    {
        get { return _Color; }
        set
        {
            if (this._Color != value)
            {
                this._Color = value;
                SetShaderColor("_Color", value);
            }
        }
    }

    public Color hColor
    {
        get { return _HColor; }
        set
        {
            if (this._HColor != value)
            {
                this._HColor = value;
                SetShaderColor("_HColor", value);
            }
        }
    }

    public Color sColor
    {
        get { return _SColor; }
        set
        {
            if (this._SColor != value)
            {
                this._SColor = value;
                SetShaderColor("_SColor", value);
            }
        }
    }


    public float rampThreshold
    {
        get { return _RampThreshold; }
        set
        {
            if (this._RampThreshold != value)
            {
                this._RampThreshold = value;
                SetShaderFloat("_RampThreshold", value);
            }
        }
    }

    public float rampSmooth
    {
        get { return _RampSmooth; }
        set
        {
            if (this._RampSmooth != value)
            {
                this._RampSmooth = value;
                SetShaderFloat("_RampSmooth", value);
            }
        }
    }

    public Color ambientRight
    {
        get { return _TCP2_AMBIENT_RIGHT; }
        set
        {
            if (this._TCP2_AMBIENT_RIGHT != value)
            {
                this._TCP2_AMBIENT_RIGHT = value;
                this.SetShaderColor("_TCP2_AMBIENT_RIGHT", value);
            }
        }
    }

    public Color ambientLeft
    {
        get { return _TCP2_AMBIENT_LEFT; }
        set
        {
            if (this._TCP2_AMBIENT_LEFT != value)
            {
                this._TCP2_AMBIENT_LEFT = value;
                this.SetShaderColor("_TCP2_AMBIENT_LEFT", value);
            }
        }
    }

    public Color ambientTop
    {
        get { return _TCP2_AMBIENT_TOP; }
        set
        {
            if (this._TCP2_AMBIENT_TOP != value)
            {
                this._TCP2_AMBIENT_TOP = value;
                this.SetShaderColor("_TCP2_AMBIENT_TOP", value);
            }
        }
    }

    public Color ambientBottom
    {
        get { return _TCP2_AMBIENT_BOTTOM; }
        set
        {
            if (this._TCP2_AMBIENT_BOTTOM != value)
            {
                this._TCP2_AMBIENT_BOTTOM = value;
                this.SetShaderColor("_TCP2_AMBIENT_BOTTOM", value);
            }
        }
    }

    public Color ambientFront
    {
        get { return _TCP2_AMBIENT_FRONT; }
        set
        {
            if (this._TCP2_AMBIENT_FRONT != value)
            {
                this._TCP2_AMBIENT_FRONT = value;
                this.SetShaderColor("_TCP2_AMBIENT_FRONT", value);
            }
        }
    }

    public Color ambientBack
    {
        get { return _TCP2_AMBIENT_BACK; }
        set
        {
            if (this._TCP2_AMBIENT_BACK != value)
            {
                this._TCP2_AMBIENT_BACK = value;
                this.SetShaderColor("_TCP2_AMBIENT_BACK", value);
            }
        }
    }


    /// <summary>
    /// For materials on the hr renderer, SetShaderColor multiplies this color by the hair palette
    /// color. UpdateShaderParams, which runs on shader or palette changes, writes a luminance gray
    /// of it to hr instead.
    /// </summary>
    public Color rimColor
    {
        get { return _RimColor; }
        set
        {
            if (this._RimColor != value)
            {
                this._RimColor = value;
                SetShaderColor("_RimColor", value);
            }
        }
    }

    public float rimMin
    {
        get { return _RimMin; }
        set
        {
            if (this._RimMin != value)
            {
                this._RimMin = value;
                SetShaderFloat("_RimMin", value);
            }
        }
    }

    public float rimMax
    {
        get { return _RimMax; }
        set
        {
            if (this._RimMax != value)
            {
                this._RimMax = value;
                SetShaderFloat("_RimMax", value);
            }
        }
    }

    /// <summary>
    /// Materials take the depth test as a float property, so the enum is cast to int. This setter
    /// writes to every cached material, while UpdateShader sets _ZTest only on alpha-test ones.
    /// </summary>
    public ZTest zTest
    {
        get { return _ZTest; }
        set
        {
            if (this._ZTest != value)
            {
                this._ZTest = value;
                SetShaderFloat("_ZTest", (int)value);
            }
        }
    }

    /// <summary>
    /// Hip speed threshold in units per second. Update estimates the speed with a fixed 1/30 s
    /// step, so the default 10 means the hips moving more than about 0.333 between two frames
    /// triggers physics damping.
    /// </summary>
    [SerializeField]
    private float _ResetVelThreshold = 10.0f;

    public float ResetVelThreshold
    {
        get
        {
            return this._ResetVelThreshold;
        }
        set
        {
            this._ResetVelThreshold = value;
        }
    }

    /// <summary>
    /// Hip yaw-rate threshold in degrees per second, estimated with the same 1/30 s step. The
    /// default 720 means a turn of more than 24 degrees between two frames triggers damping.
    /// </summary>
    [SerializeField]
    private float _ResetRotSThreshold = 720.0f;

    public float ResetRotSThreshold
    {
        get
        {
            return this._ResetRotSThreshold;
        }
        set
        {
            this._ResetRotSThreshold = value;
        }
    }


    /// <summary>
    /// UpdateTextureAndMorph sets this from the eyeball compose result's blockEyeLookAt parameter.
    /// While it is true, UpdateEyeLookAt leaves the eyes alone.
    /// </summary>
    private bool _blockEyeLookAt = false;

    public bool BlockEyeLookAt
    {
        get
        {
            return this._blockEyeLookAt;
        }
        set
        {
            this._blockEyeLookAt = value;

            // Centring the eyes when blocking starts keeps them from staying at the last gaze
            // offset.
            if (this.BlockEyeLookAt)
            {
                this.SetEyeDirection(Vector2.zero);
            }
        }
    }

    /// <summary>
    /// While true, the IKLookAt setter ignores every change, including changes made by
    /// OnLookAtCamera.
    /// </summary>
    public bool IKLookAtChangeLock = false;


    /// <summary>
    /// Fetched in Awake. ApplyRootMotion, the look-at IK and the hand layers all use it.
    /// </summary>
    private Animator _animator;

    public Animator Animator
    {
        get
        {
            return this._animator;
        }
    }

    /// <summary>
    /// Cached in Awake right after EnableAnimationController has left it as the only enabled
    /// AnimationController.
    /// </summary>
    private EmotionAnimationController _emotionAnimationController;

    //正直、ここでアクセスしてくる可能性がある方全員公開じゃないと色々不便。
    public EmotionAnimationController EmotionAnimationController
    {
        get
        {
            return this._emotionAnimationController;
        }
    }

    /// <summary>
    /// Whether OnAnimatorIK drives the head look-at. Its setter eases IKLookAtWeight instead of
    /// switching it at once.
    /// </summary>
    [SerializeField]
    private bool _IKLookAt = true;

    /// <summary>
    /// Whether to do the LookAt
    /// </summary>
    public bool IKLookAt
    {
        get
        {
            return this._IKLookAt;
        }
        set
        {
            // Requests equal to the current value, or made while IKLookAtChangeLock is set, are
            // ignored. Coroutines need an active, enabled component, so an inactive avatar takes
            // the else branch and jumps straight to the end state.
            if (this._IKLookAt != value && !IKLookAtChangeLock)
            {
                if (isActiveAndEnabled)
                {
                    // Turning on sets the flag first, so OnAnimatorIK starts using the weight
                    // while it eases from 0 to 0.6 over a 0.25 duration.
                    if (value == true)
                    {
                        this._IKLookAt = value;
                        Util.RollUp(this, 0.25f, 0.0f, 0.6f, (v) =>
                        {
                            this._IKLookAtWeight = v;
                        }, null, Util.EasedInOutValue);
                    }
                    else if (value == false)
                    {
                        // Turning off keeps the flag true while the weight eases from 0.6 to 0.
                        // Only in the completion callback is the flag cleared and the gaze
                        // centred, so the head turns back gradually.
                        Util.RollUp(this, 0.25f, 0.6f, 0.0f, (v) =>
                        {
                            this._IKLookAtWeight = v;
                        }, null, Util.EasedInOutValue, () =>
                        {
                            this._IKLookAt = value;
                            this.SetEyeDirection(Vector2.zero);
                        });
                    }
                }
                else
                {
                    // Without an active component, the flag and weight are set together: weight
                    // 0.6 when on and 0 when off.
                    this._IKLookAt = value;
                    this._IKLookAtWeight = this._IKLookAt ? 0.6f : 0;
                }
            }
        }
    }

    /// <summary>
    /// Overall weight passed to Animator.SetLookAtWeight. 0.6 is both the default and the value the
    /// IKLookAt ramp reaches when turned on, so setting it directly is overwritten by the next
    /// ramp.
    /// </summary>
    [SerializeField]
    private float _IKLookAtWeight = 0.6f;

    /// <summary>
    /// Weigth of the LookAt
    /// </summary>
    public float IKLookAtWeight
    {
        get
        {
            return this._IKLookAtWeight;
        }
        set
        {
            this._IKLookAtWeight = value;
        }
    }

    /// <summary>
    /// Clamp weight passed as the last argument of SetLookAtWeight, limiting how far the look-at
    /// can bend toward its range limit.
    /// </summary>
    [SerializeField]
    private float _IKLookAtClampWeight = 0.5f;

    /// <summary>
    /// Weight the character will have at the end of its range of motion
    /// </summary>
    public float IKLookAtClampWeight
    {
        get
        {
            return this._IKLookAtClampWeight;
        }
        set
        {
            this._IKLookAtClampWeight = value;
        }
    }


    /// <summary>
    /// Lets UpdateEyeLookAt steer the eyes toward lookAt even while the head IK is off. Turning it
    /// off centres the eyes.
    /// </summary>
    private bool _LookAtEyeOnly = false;
    public bool LookAtEyeOnly
    {
        get
        {
            return this._LookAtEyeOnly;
        }
        set
        {
            if (this.LookAtEyeOnly != value)
            {
                this._LookAtEyeOnly = value;

                if (!this.LookAtEyeOnly)
                {
                    SetEyeDirection(Vector2.zero);
                }
            }
        }
    }

    /// <summary>
    /// Passes straight through to the Animator fetched in Awake, so it needs that Animator to
    /// exist.
    /// </summary>
    public bool ApplyRootMotion
    {
        get
        {
            return this._animator.applyRootMotion;
        }
        set
        {
            this._animator.applyRootMotion =  value;
        }
    }

    /// <summary>
    /// Exposes the live compose info, not the clone Apply works on. Edits made here show only after
    /// the next Apply.
    /// </summary>
    public AvatarComposeInfo CI
    {
        get { return composeInfo; }
    }

    /// <summary>
    /// Defaults to true, so OnEnable starts the blinker without any call.
    /// </summary>
    private bool _eyeBlink = true;

    /// <summary>
    /// CheckEyeBlink starts or stops the blinker to match the new value. Setting the same value
    /// twice never starts a second blinker.
    /// </summary>
    public bool EyeBlink
    {
        get { return this._eyeBlink; }
        set
        {
            this._eyeBlink = value;
            this.CheckEyeBlink();
        }
    }


    private bool _talkingMouse = false;
    public bool TalkingMouse
    {
        get { return this._talkingMouse; }

        set
        {
            this._talkingMouse = value;
            this.CheckTalkingMouse();
        }
    }

    /// <summary>
    /// Non-null while each coroutine runs. CheckEyeBlink and CheckTalkingMouse compare them with
    /// the flags, so at most one of each runs.
    /// </summary>
    private Coroutine eyeBlinkerCoroutine;
    private Coroutine talkingMouseCoroutine;

    /// <summary>
    /// Names of the last requested expressions. PlayFacialExpressionAnim sets both, so a following
    /// PlayEyeExpressionAnim with the same name is skipped. PlayEyeExpressionAnim empties the
    /// facial name, so any later PlayFacialExpressionAnim restarts.
    /// </summary>
    private string prevPlayingFacialAnimName = null;
    private Coroutine prevFacialPlayingCoroutine = null;

    private string prevPlayingEyeAnimName = null;
    private Coroutine prevEyePlayingCoroutine = null;

    /// <summary>
    /// Resets the toon parameters to the built-in look. It writes the fields directly and bypasses
    /// the setters, so no material changes until UpdateShaderParams or a setter runs.
    /// </summary>
    private void InitShaderValues()
    {
        this._Color = Color.white;
        this._HColor = Color.white;
        this._SColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        this._RampThreshold = 0.5f;
        this._RampSmooth = 1.0f;

        // All six ambient directions start from one shared dark color copied from the right side.
        this._TCP2_AMBIENT_RIGHT = new Color(0.11f, 0.09f, 0.09f, 1.0f);
        this._TCP2_AMBIENT_LEFT = this._TCP2_AMBIENT_RIGHT;
        this._TCP2_AMBIENT_TOP = this._TCP2_AMBIENT_RIGHT;
        this._TCP2_AMBIENT_BOTTOM = this._TCP2_AMBIENT_RIGHT;
        this._TCP2_AMBIENT_FRONT = this._TCP2_AMBIENT_RIGHT;
        this._TCP2_AMBIENT_BACK = this._TCP2_AMBIENT_RIGHT;

        this._HasRim = true;
        // Channels are given out of 255 and divided down: 139/255 is about 0.545, 189/255 about
        // 0.741 and 195/255 about 0.765, with alpha 0.7.
        this._RimColor = new Color(139 / 255.0f, 189 / 255.0f, 195 / 255.0f, 0.7f);
        this._RimMin = 0.5f;
        this._RimMax = 1.0f;

        this._ZTest = ZTest.Less;
    }

    /// <summary>
    /// Unity appends this suffix to a material's name when Renderer.materials makes a per-renderer
    /// copy. GetOriginalMaterialName strips it to recover the name LiaManager knows.
    /// </summary>
    private const string materialInstanceNamePostfix = " (Instance)";

    /// <summary>
    /// Chooses by the enum's integer value: 0 gives m_def and every other value gives w_def.
    /// </summary>
    public string GetDefaultAssetName()
    {
        return ((int)gender == 0) ? "m_def" : "w_def"; 
    }

        /// <summary>
        /// Same rule as GetDefaultAssetName: 0 gives m_fdef and every other value gives w_fdef.
        /// </summary>
        public string GetFaceDefaultAssetName()
        {
                return ((int)gender == 0) ? "m_fdef" : "w_fdef";
        }

        /// <summary>
        /// Tracks each body part's bounding-box centre and gives each transparent part a queue
        /// offset. UpdateRenderingOrder feeds and reads it every LateUpdate.
        /// </summary>
        private RenderQueue renderQueue = new RenderQueue();
    public RenderQueue RenderQueue
    {
        get { return renderQueue; }
    }

    /// <summary>
    /// The order matters. Shader fields are reset first, springManager must exist before any jiggle
    /// setup, and the bone-name lookup must be filled before SetBone rebinds a grafted mesh.
    /// EnableAnimationController then leaves only EmotionAnimationController enabled among the
    /// AnimationController components.
    /// </summary>
    void Awake()
    {
        InitShaderValues();

        springManager = GetComponent<SpringManager>();

        AddSpringBoneOnBreasts();

        UpdateChildListByName();

        this.EnableAnimationController<EmotionAnimationController>();
        this._animator = GetComponent<Animator>();
        this._emotionAnimationController = GetComponent<EmotionAnimationController>();
    }

    /// <summary>
    /// Maps bone or transform names to transforms anywhere in the hierarchy, and is used to rebind
    /// grafted meshes and attach emitters to this skeleton. When two transforms share a name, the
    /// one visited later wins.
    /// </summary>
    private Dictionary<string, Transform> childListByName = new Dictionary<string, Transform>();
    /// <summary>
    /// Rebuilds the map from scratch, dropping names of transforms that are no longer found under
    /// this avatar.
    /// </summary>
    private void UpdateChildListByName()
    {
        childListByName.Clear();
        foreach (var tr in GetComponentsInChildren<Transform>())
        {
            childListByName[tr.name] = tr;
        }
    }

    /// <summary>
    /// Adds or overwrites only the names under one newly grafted root without clearing the map.
    /// This is enough after ApplyNewJiggleBone attaches a chain.
    /// </summary>
    private void UpdateChildListByName(Transform appendingRoot)
    {
        foreach (var tr in appendingRoot.GetComponentsInChildren<Transform>())
        {
            childListByName[tr.name] = tr;
        }
    }

    /// <summary>
    /// Jiggle chains grafted onto the skeleton, keyed by their root bone name. A chain name is
    /// grafted once, so a second part carrying a chain with the same root name reuses the first.
    /// </summary>
    private Dictionary<string, Transform> boneNameToJiggleBoneRoot = new Dictionary<string, Transform>();

    public struct BoneNameAndAssetName
    {
        public string boneName;
        public string assetName;

        public BoneNameAndAssetName(string boneName, string assetName)
        {
            this.boneName = boneName;
            this.assetName = assetName;
        }
    }

    private void AddSpringBoneOnBreasts()
    {
    }

    /// <summary>
    /// Drops as many characters as " (Instance)" has, which is 11, so "abc (Instance)" becomes
    /// "abc". The name must end with that suffix for the result to be meaningful.
    /// </summary>
    public static string GetOriginalMaterialName(string name)
    {
        return name.Substring(0, name.Length - materialInstanceNamePostfix.Length);
    }

    /// <summary>
    /// Walks from a bone up through its parents for as long as the names are jiggle-bone names,
    /// marking each one as used. When a SpringBone's nextName is the root of another grafted chain,
    /// it recurses into that chain so linked chains are kept too. Already-marked bones do not
    /// recurse again, which stops chains that link back from looping.
    /// </summary>
    void GatherUsedJiggleBoneNamesList(Dictionary<string, bool> usedBoneNames, Transform bone)
    {
        while (JiggleBone.IsJiggleBoneName(bone.name))
        {
            if (!usedBoneNames.ContainsKey(bone.name))
            {
                usedBoneNames.Add(bone.name, true);

                Transform boneRoot;
                var spring = bone.GetComponent<SpringBone>();
                if (spring != null && !string.IsNullOrEmpty(spring.nextName) &&
                    boneNameToJiggleBoneRoot.TryGetValue(spring.nextName, out boneRoot)
                    )

                {
                    this.GatherUsedJiggleBoneNamesList(usedBoneNames, boneRoot);
                }
            }

            bone = bone.parent;
        }
    }

    /// <summary>
    /// Keeps only the grafted jiggle chains still reached from the bones of some part renderer,
    /// meaning one carrying PartProperty. Every other chain is unregistered from springManager,
    /// destroyed and dropped from the map, and then the name lookup is rebuilt.
    /// </summary>
    private void RemoveUnnecessaryJiggleBones()
    {
        Dictionary<string, bool> usedBoneNames = new Dictionary<string, bool>();

        var smrs = base.transform.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (var smr in smrs)
        {
            var prop = smr.GetComponent<PartProperty>();

            if (prop == null)
            {
                continue;
            }

            for (int i = 0; i < smr.bones.Length; ++i)
            {
                var bone = smr.bones[i];
                // Bones whose name starts with 'B', such as the Bip01 paths used elsewhere in this
                // class, are not walked.
                if (bone.name[0] != 'B')
                {
                    this.GatherUsedJiggleBoneNamesList(usedBoneNames, bone);
                }
            }
        }


        // Removals are collected first because a Dictionary cannot be modified while it is being
        // enumerated.
        List<string> jiggleNameToRemove = new List<string>();

        foreach (var kvp in boneNameToJiggleBoneRoot)
        {
            if (usedBoneNames.ContainsKey(kvp.Key))
            {
                continue;
            }

            DetachJiggleBones(kvp.Value);
            UnityEngine.Object.Destroy(kvp.Value.gameObject);
            jiggleNameToRemove.Add(kvp.Key);
        }

        for (int i = 0; i < jiggleNameToRemove.Count; ++i)
        {
            boneNameToJiggleBoneRoot.Remove(jiggleNameToRemove[i]);
        }

        UpdateChildListByName();
    }

    /// <summary>
    /// For each chain root taken from a part prefab, finds the bone of this skeleton with the same
    /// name as the root's prefab parent and moves the chain there, keeping its local pose. The
    /// chain is then initialised in springManager, recorded by root name, and its bone names are
    /// added to the lookup. Roots already grafted are skipped, so the chain already on the skeleton
    /// keeps running.
    /// </summary>
    private void ApplyNewJiggleBone(string assetName, List<Transform> jiggleBoneRoots)
    {
        foreach (var jiggleBoneRoot in jiggleBoneRoots)
        {
            if (boneNameToJiggleBoneRoot.ContainsKey(jiggleBoneRoot.name))
            {
                continue;
            }

            var parentBone = this.childListByName[jiggleBoneRoot.parent.name];
            Util.SetParentPreservingLocalTransform(jiggleBoneRoot, parentBone);

            springManager.InitJiggleBoneComponent(jiggleBoneRoot);

            boneNameToJiggleBoneRoot[jiggleBoneRoot.name] = jiggleBoneRoot;

            UpdateChildListByName(jiggleBoneRoot);
        }
    }

    /// <summary>
    /// Recursively unregisters every JiggleBone in the subtree from springManager, so the manager
    /// drops them before the subtree is destroyed.
    /// </summary>
    private void DetachJiggleBones(Transform bone)
    {
        var jiggleBone = bone.GetComponent<JiggleBone>();

        if (jiggleBone != null)
        {
            this.springManager.RemoveJiggleBone(jiggleBone);
        }

        for (int i = 0; i < bone.childCount; ++i)
        {
            this.DetachJiggleBones(bone.GetChild(i));
        }
    }

    /// <summary>
    /// Adds a SpringBone to the bone, registers it with springManager and links it to the first
    /// child, so the bone needs at least one child.
    /// </summary>
    private SpringBone InitBreastBone(Transform bone)
    {
        var springBone = bone.gameObject.AddComponent<SpringBone>();
        springManager.AddJiggleBone(springBone);
        springBone.SetChildBone(bone.GetChild(0));
        return springBone;
    }


    /// <summary>
    /// Finds chain roots in a part prefab: JiggleBones, inactive ones included, whose parent has a
    /// biped name while their own name is not one. That is the first non-skeleton bone hanging off
    /// the skeleton on each branch.
    /// </summary>
    private List<Transform> GetPhysicalJiggleBoneRoots(Transform transform)
    {
        List<Transform> jiggleBoneRoot = new List<Transform>();

        var jiggleBones = transform.GetComponentsInChildren<JiggleBone>(true);
        for (int i = 0; i < jiggleBones.Length; ++i)
        {
            var jiggleBone = jiggleBones[i];

            if (JiggleBone.IsBipedName(jiggleBone.transform.parent.name) && !JiggleBone.IsBipedName(jiggleBone.name))
            {
                jiggleBoneRoot.Add(jiggleBones[i].transform);
            }
        }
        return jiggleBoneRoot;
    }

    /// <summary>
    /// Forced two-sided wins over forced one-sided, and either one wins over the metadata's
    /// twoSided flag.
    /// </summary>
    private bool IsTwoSided(LiaMetaInfo layeredTexture)
    {
        if (forceTwoSided)
        {
            return true;
        }
        if (forceOneSided)
        {
            return false;
        }
        return layeredTexture.twoSided;
    }

    /// <summary>
    /// Moves the eyeball texture offsets by the gaze. The iris moves by 5% of its tile size per
    /// unit of direction, the highlight by 2% horizontally and 1% vertically, and the shadow layer
    /// keeps its base offset. Example: eyeballCoord (0.25, 0.5, 0.5, 0.25) with direction (0.5, 0)
    /// gives an iris offset x of 0.25 + 0.5 × 0.5 × 0.05 = 0.2625.
    /// </summary>
    public void ApplyEyeDirection()
    {
        if (faceMaterial == null)
        {
            return;
        }

        // Only shaders whose name contains Face are given the eyeball slots, so any other shader
        // on the face material is left alone.
        if (!faceMaterial.shader.name.Contains("Face"))
        {
            return;
        }

        faceMaterial.SetTextureOffset("_Eyeball", new Vector2(eyeballCoord.x + eyeDirection.x * eyeballCoord.z * 0.05f, eyeballCoord.y + eyeDirection.y * eyeballCoord.w * 0.05f));
        faceMaterial.SetTextureScale("_Eyeball", new Vector2(eyeballCoord.z, eyeballCoord.w));
        faceMaterial.SetTextureOffset("_Eyeballhl", new Vector2(eyeballhlCoord.x + eyeDirection.x * eyeballhlCoord.z * 0.02f, eyeballhlCoord.y + eyeDirection.y * eyeballhlCoord.w * 0.01f));
        faceMaterial.SetTextureScale("_Eyeballhl", new Vector2(eyeballhlCoord.z, eyeballhlCoord.w));
        faceMaterial.SetTextureOffset("_Eyeballsh", new Vector2(eyeballshCoord.x, eyeballshCoord.y));
        faceMaterial.SetTextureScale("_Eyeballsh", new Vector2(eyeballshCoord.z, eyeballshCoord.w));
    }

    /// <summary>
    /// Prefers the Animator's humanoid mapping. It falls back to the Bip01 path when there is no
    /// Animator or the avatar has no hips bone, and returns null when neither finds one.
    /// </summary>
    public Transform GetHipTransform()
    {
        Transform hip = null;
        if (_animator != null)
        {
            hip = _animator.GetBoneTransform(HumanBodyBones.Hips);
        }
        if (hip == null)
        {
            hip = this.transform.Find("Bip01/Bip01 Pelvis");
        }
        return hip;
    }

    /// <summary>
    /// Same fallback as GetHipTransform, with the full Bip01 chain down to the head.
    /// </summary>
    public Transform GetHeadTransform()
    {
        Transform head = null;
        if (_animator != null)
        {
            head = _animator.GetBoneTransform(HumanBodyBones.Head);
        }
        if (head == null)
        {
            head = this.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 Head");
        }
        return head;
    }

    /// <summary>
    /// Enables components whose exact runtime type is T and disables every other
    /// AnimationController, subclasses of T included. Returns the last match in GetComponents
    /// order, or null when none matches, in which case every controller ends up disabled.
    /// </summary>
    public T EnableAnimationController<T>() where T : AnimationController
    {
        T enabledController = null;
        foreach (var ac in GetComponents<AnimationController>())
        {
            if (typeof(T) == ac.GetType())
            {
                enabledController = (T)ac;
                ac.enabled = true;
            }
            else
            {
                ac.enabled = false;
            }
        }
        return enabledController;
    }

    /// <summary>
    /// Enables only the given instance and disables every other AnimationController on the object.
    /// A controller that is not on this object leaves all of them disabled.
    /// </summary>
    public void EnableAnimationController(AnimationController ac)
    {
        foreach (var controller in GetComponents<AnimationController>())
        {
            if (ac == controller)
            {
                controller.enabled = true;
            }
            else
            {
                controller.enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns the first enabled controller in GetComponents order, or null. ApplyPartModel uses it
    /// to notify the controller about an avatar change.
    /// </summary>
    public AnimationController GetEnabledAnimationController()
    {
        foreach (var controller in GetComponents<AnimationController>())
        {
            if (controller.enabled)
            {
                return controller;
            }
        }
        return null;
    }

    /// <summary>
    /// Only stores the target. UpdateEyeLookAt and OnAnimatorIK read it each frame.
    /// </summary>
    public void SetEyeLookAtTarget(Transform transform)
    {
        lookAt = transform;
    }

    public Transform GetEyeLookAtTarget()
    {
        return lookAt;
    }

    /// <summary>
    /// Local head-bone directions, one per gender, that UpdateEyeLookAt treats as the way the face
    /// points. Both are unit-length vectors in the local XY plane.
    /// </summary>
    private readonly Vector3 headUpLocalW = new Vector3(-0.184446f, 0.982843f, 0f);
    private readonly Vector3 headUpLocalM = new Vector3(-0.203353f, 0.979106f, 0f);

    /// <summary>
    /// Turns the direction from the head to the target into a gaze offset. The horizontal part
    /// comes from the angle between head and target projected onto XZ, and the vertical part from a
    /// cross product in the YZ plane. It runs only with a target, with IKLookAt or LookAtEyeOnly
    /// on, while not blocked, and with a humanoid head bone.
    /// </summary>
    private void UpdateEyeLookAt()
    {
        if (lookAt == null)
        {
            return;
        }

        if (IKLookAt || LookAtEyeOnly)
        {
            if (!BlockEyeLookAt)
            {
                float h = 0f;
                float v = 0f;

                Transform head = _animator.GetBoneTransform(HumanBodyBones.Head);
                if (head == null)
                {
                    return;
                }

                Vector3 headUpLocal = gender == Gender.w ? headUpLocalW : headUpLocalM;
                Vector3 headDir = head.TransformDirection(headUpLocal).normalized;
                Vector3 targetDir = (lookAt.position - head.position).normalized;

                Vector3 headDirXZ = new Vector3(headDir.x, 0f, headDir.z);
                Vector3 targetDirXZ = new Vector3(targetDir.x, 0f, targetDir.z);

                // Angles below 60 degrees map linearly onto 0..0.5, so 30 degrees gives 0.25. 60
                // degrees or more stays at 0.5.
                float angle = Vector3.Angle(headDirXZ, targetDirXZ);
                if (angle < 60f)
                {
                    h = angle / 120f;
                }
                else
                {
                    h = 0.5f;
                }

                // The sign of the cross product's Y tells which side of the face the target lies
                // on, and one side becomes negative.
                if (Vector3.Cross(headDirXZ, targetDirXZ).y < 0f)
                {
                    h = -h;
                }

                Vector3 headDirYZ = new Vector3(0f, headDir.y, headDir.z);
                Vector3 targetDirYZ = new Vector3(0f, targetDir.y, targetDir.z);

                // The X of the YZ cross product grows with the sine of the vertical angle scaled
                // by both projected lengths. The clamp to -0.1..0.2 allows twice as much travel
                // one way as the other.
                v = Vector3.Cross(headDirYZ, targetDirYZ).x;
                if (v > 0.2f)
                {
                    v = 0.2f;
                }
                if (v < -0.1f)
                {
                    v = -0.1f;
                }

                SetEyeDirection(new Vector2(h, v));
            }
        }
    }

    /// <summary>
    /// Body parts and their renderers whose bounding centres feed renderQueue each frame.
    /// ApplyBodyPartChanges rebuilds it whenever body parts change.
    /// </summary>
    private List<Pair<string, SkinnedMeshRenderer>> refreshOrderingParts = new List<Pair<string, SkinnedMeshRenderer>>();

    /// <summary>
    /// Feeds each part's current world bounding-box centre to renderQueue and lets it re-sort. It
    /// then moves every material at or beyond 2450, Unity's alpha-test queue, to 3000, Unity's
    /// transparent queue, plus the part's offset. Materials below 2450 keep their queue. Example:
    /// an offset of 3 puts the part's transparent materials at 3003.
    /// </summary>
    private void UpdateRenderingOrder()
    {
        for (int i = 0; i < refreshOrderingParts.Count; i++)
        {
            var part = refreshOrderingParts[i];
            renderQueue.UpdateBoundingBoxCenter(part.First, part.Second.bounds.center);
        }

        renderQueue.RecalcOrdering();

        for (int i = 0; i < refreshOrderingParts.Count; i++)
        {
            var part = refreshOrderingParts[i];
            // Renderer.materials returns this renderer's own instances, so queue changes stay on
            // this avatar.
            foreach (var mat in part.Second.materials)
            {
                if (mat.renderQueue >= 2450)
                {
                    mat.renderQueue = 3000 + renderQueue.OffsetForPart(part.First);
                }
            }
        }
    }

    private bool leftIsPivot = true;

    /// <summary>
    /// Snapshots the current shader parameters into an AvatarShaderSetting. SetShaderSetting hands
    /// one back, and the setting writes itself onto this avatar.
    /// </summary>
    public AvatarShaderSetting GetShaderSetting()
    {
        return new AvatarShaderSetting(this);
    }

    public void SetShaderSetting(AvatarShaderSetting ss)
    {
        ss.SetTo(this);
    }

    /// <summary>
    /// Passing false does not release the override; it forces one-sided. ForceTwoSidedRelease
    /// returns control to the metadata flag. Both mark shaders dirty, so the change shows in the
    /// next LateUpdate.
    /// </summary>
    public void ForceTwoSided(bool forceTwoSided)
    {
        if (forceTwoSided)
        {
            this.forceTwoSided = true;
            this.forceOneSided = false;
        }
        else
        {
            this.forceTwoSided = false;
            this.forceOneSided = true;
        }
        isShaderDirty = true;
    }

    public void ForceTwoSidedRelease()
    {
        this.forceTwoSided = false;
        this.forceOneSided = false;
        isShaderDirty = true;
    }

    public List<String> GetCostumeNameList()
    {
        return costumeStack.GetNameList();
    }

    public List<CostumeInfo> GetCostumeList()
    {
        return costumeStack.GetList();
    }

    /// <summary>
    /// Converts each costume through GetSimpleCostumeInfo, keeping the stack's order.
    /// </summary>
    public List<SimpleCostumeInfo> GetSimpleCostumeList()
    {
        List<CostumeInfo> src = costumeStack.GetList();

        List<SimpleCostumeInfo> dst = new List<SimpleCostumeInfo>();

        for (int i = 0; i < src.Count; i++)
        {
            dst.Add(src[i].GetSimpleCostumeInfo());
        }

        return dst;
    }

    /// <summary>
    /// Collects the di field of each costume in stack order. The list has one entry per costume,
    /// duplicates included.
    /// </summary>
    public List<String> GetCostumeIds()
    {
        List<CostumeInfo> src = costumeStack.GetList();

        List<String> dst = new List<String>();

        for (int i = 0; i < src.Count; i++)
        {
            dst.Add(src[i].di);
        }

        return dst;
    }

    public CostumeInfo GetCostumeByItemId(string itemId)
    {
        return costumeStack.GetByItemId(itemId);
    }

    public void SetCostumeByItemId(string itemId, CostumeInfo costume)
    {
        costumeStack.SetByItemId(itemId, costume);
    }


    public CostumeInfo GetCostume(string costumeName)
    {
        return costumeStack.Get(costumeName);
    }

    public bool HasCostume(string costumeName)
    {
        return costumeStack.Has(costumeName);
    }

    /// <summary>
    /// Delegates to the stack. The flag is passed on for the stack to use when the costume's
    /// palette is missing, and the result is the stack's own answer.
    /// </summary>
    public bool SetCostume(string costumeName, bool setDefaultPaletteWhenNotExist = false)
    {
        return costumeStack.Set(costumeName, setDefaultPaletteWhenNotExist);
    }

    public bool SetCostume(string costumeName, CostumeInfo costume, bool setDefaultPaletteWhenNotExist = false)
    {
        return costumeStack.Set(costumeName, costume, setDefaultPaletteWhenNotExist);
    }

    public void RemoveCostume(string costumeName)
    {
        costumeStack.Remove(costumeName);
    }

    public void RemoveCostume(CostumeInfo costume)
    {
        costumeStack.Remove(costume);
    }

    /// <summary>
    /// After the stack resets, CheckNaked puts the briefs and, when preventNaked allows, default
    /// clothing back into the compose info.
    /// </summary>
    public void ResetCostume()
    {
        costumeStack.ResetAll();
        CheckNaked();
    }

    /// <summary>
    /// Collects the costumes to remove into a separate list first, because RemoveCostume changes
    /// the stack that GetCostumeList reads. Costumes whose IsKeepAllAvatarCostume is true stay.
    /// Unlike ResetCostume, no CheckNaked runs here.
    /// </summary>
    public void ResetCostumeKeepFaceAndSkinColor()
    {
        List<CostumeInfo>list = new List<CostumeInfo>();
        foreach(var costume in GetCostumeList()){
            if(!costume.IsKeepAllAvatarCostume()){
                list.Add(costume);
            }
        }
        foreach(var costume in list){
            RemoveCostume(costume);
        }
    }


    /// <summary>
    /// Only edits the compose info. The face changes on screen after the next Apply.
    /// </summary>
    public void SetFacialExpression(string partName, string e)
    {
        composeInfo.SetFacialExpression(partName, e);
    }

    public void SetFacialExpression(string e)
    {
        composeInfo.SetFacialExpression(e);
    }

    public void SetSkinTone(string skinTone)
    {
        composeInfo.SetSkinTone(skinTone);
    }

    public string GetSkinTone()
    {
        return composeInfo.GetSkinTone();
    }


    /// <summary>
    /// Changes only the compose info. CheckNaked then refills briefs and any required clothing the
    /// change left empty. Nothing changes on screen until Apply.
    /// </summary>
    public void SetPart(PartType partType, string partName, string assetName)
    {
        composeInfo.SetPart(partType, partName, assetName);
        this.CheckNaked();
    }

    public void RemovePart(PartType partType, string partName)
    {
        composeInfo.RemovePart(partType, partName);
        this.CheckNaked();
    }

    public void RemovePart(PartType partType)
    {
        composeInfo.RemovePart(partType);
        this.CheckNaked();
    }

    /// <summary>
    /// Removes every part of the type except the named one in the compose info, then refills
    /// defaults through CheckNaked.
    /// </summary>
    public void RemovePartExcept(PartType partType, string partName)
    {
        composeInfo.RemovePartExcept(partType, partName);
        this.CheckNaked();
    }

    public string GetPartIgnoringDefault(PartType partType, string partName)
    {
        return composeInfo.GetPartIgnoringDefault(partType, partName);
    }

    public void SetPalette(PartType partType, string partName, List<string> palette)
    {
        composeInfo.SetPalette(partType, partName, palette);
    }

    /// <summary>
    /// Stops any pending face or eye transition before starting a new one, because both run the
    /// same close-then-apply sequence and would race on the compose info. A repeat with the current
    /// name is ignored.
    /// </summary>
    public void PlayFacialExpressionAnim(string e)
    {
        if (prevPlayingFacialAnimName != e)
        {
            if (prevFacialPlayingCoroutine != null)
            {
                StopCoroutine(prevFacialPlayingCoroutine);
            }

            if (prevEyePlayingCoroutine != null)
            {
                StopCoroutine(prevEyePlayingCoroutine);
            }

            prevFacialPlayingCoroutine = StartCoroutine(_PlayFacialExpressionAnim(e));
            prevPlayingFacialAnimName = e;
            prevPlayingEyeAnimName = e;
        }
    }

    /// <summary>
    /// Closes the eyelids and waits for that Apply to finish, then writes the target expression to
    /// every face part and starts a second Apply, which is not awaited. Resetting lastEyeBlinkTime
    /// pushes the idle blinker's next blink back by a full random interval.
    /// </summary>
    IEnumerator _PlayFacialExpressionAnim(string e)
    {
        lastEyeBlinkTime = Time.time;
        SetFacialExpression("eyelid", "close");
        AsyncRequest<bool> ar = Apply(permanentTexture: false);
        while (!ar.isDone)
        {
            yield return 0;
        }
        SetFacialExpression(e);
        Apply(permanentTexture: false);
        prevFacialPlayingCoroutine = null;
        yield return 0;
    }

    /// <summary>
    /// エモーションアニメ再生用
    /// </summary>
    public void PlayEyeExpressionAnim(string e)
    {
        // Like PlayFacialExpressionAnim, but only eyebrow, eyelid and eyeball change. An
        // interrupted facial transition has its target expression written into the compose info so
        // that expression is kept, though it shows only with the next Apply.
        if (prevPlayingEyeAnimName != e)
        {
            if (prevFacialPlayingCoroutine != null)
            {
                StopCoroutine(prevFacialPlayingCoroutine);
                SetFacialExpression(prevPlayingFacialAnimName);
            }

            if (prevEyePlayingCoroutine != null)
            {
                StopCoroutine(prevEyePlayingCoroutine);
            }

            prevEyePlayingCoroutine = StartCoroutine(_PlayEyeExpressionAnim(e));
            prevPlayingEyeAnimName = e;
            prevPlayingFacialAnimName = string.Empty;
        }
    }

    IEnumerator _PlayEyeExpressionAnim(string e)
    {
        lastEyeBlinkTime = Time.time;
        SetFacialExpression("eyelid", "close");
        AsyncRequest<bool> ar = Apply(permanentTexture: false);
        while (!ar.isDone)
        {
            yield return 0;
        }
        SetFacialExpression("eyebrow", e); 
        SetFacialExpression("eyelid", e); 
        SetFacialExpression("eyeball", e);
        Apply(permanentTexture: false);
        prevEyePlayingCoroutine = null;
        yield return 0;
    }


    /// <summary>
    /// Returns the largest palette count over all LIA metadata of the part, so one layer with 3
    /// slots and another with 2 give 3. A part without metadata gives 0.
    /// </summary>
    public int GetPartPaletteCount(PartType partType, string partName)
    {
        int paletteCount = 0;

        foreach (LiaMetaInfo lt in GetPartLiaMeta(partType, partName))
        {
            paletteCount = Mathf.Max(paletteCount, lt.GetPaletteCount());
        }

        return paletteCount;
    }

    /// <summary>
    /// Returns the first non-empty default palette name at slot pi, scanning the part's metadata in
    /// order and skipping entries with too few names. Returns null when none has one.
    /// </summary>
    public String GetDefaultPalette(PartType partType, string partName, int pi)
    {
        foreach (LiaMetaInfo lt in GetPartLiaMeta(partType, partName))
        {
            if (lt.paletteNames.IsNullOrEmpty())
            {
                continue;
            }

            if (pi >= lt.paletteNames.Count)
            {
                continue;
            }
            var paletteName = lt.paletteNames[pi];
            if (string.IsNullOrEmpty(paletteName))
            {
                continue;
            }
            return paletteName;
        }
        return null;
    }

    /// <summary>
    /// Merges palette slots across every worn part. Each slot holds the last name written into it.
    /// hasModifiedPalette records whether any slot differs from its part's default, and
    /// hasPaletteMismatching whether two parts disagree on a slot.
    /// </summary>
    public class MixedPaletteInfo
    {
        private List<string> palette = new List<string>();
        public List<string> GetPalette()
        {
            return this.palette;
        }

        public string this[int i]
        {
            get
            {
                return palette[i];
            }
        }

        public int Count
        {
            get
            {
                return this.palette.Count;
            }
        }


        private List<bool> isModifiedPalette = new List<bool>();

        public bool hasModifiedPalette = false;
        public bool hasPaletteMismatching = false;

        public bool IsModifiedPalette(int i)
        {
            return this.isModifiedPalette[i];
        }

        /// <summary>
        /// Grows both lists to i + 1 entries first; EnsureArraySize is relied on to pad them so the
        /// indexers below are valid. Example: slot 0 holds "A", and name "B" arrives with default
        /// "A": both flags are set and slot 0 becomes "B". A null name sets neither flag but still
        /// overwrites the slot.
        /// </summary>
        public void SetPaletteInfo(int i, string paletteName, string defaultPaletteName)
        {
            if (i >= palette.Count)
            {
                palette.EnsureArraySize(i + 1);
                isModifiedPalette.EnsureArraySize(i + 1);
            }

            if (paletteName != null && defaultPaletteName != null && paletteName != defaultPaletteName)
            {
                this.hasModifiedPalette = true;
                this.isModifiedPalette[i] = true;
            }

            if (this.palette[i] != null && paletteName != null && this.palette[i] != paletteName)
            {
                this.hasPaletteMismatching = true;
            }
            this.palette[i] = paletteName;
        }
    }
    /// <summary>
    /// Walks every part type and every part chosen explicitly (ignoring defaults), taking each
    /// palette slot from the compose info or else from the metadata default. An empty name may not
    /// replace a slot that an earlier part already filled, so a part without a palette at slot i
    /// does not erase it.
    /// </summary>
    public MixedPaletteInfo GetMixedPaletteInfo()
    {
        MixedPaletteInfo mixed = new MixedPaletteInfo();

        foreach (PartType pt in System.Enum.GetValues(typeof(PartType)))
        {
            foreach (var kvp in CI.GetPartIgnoringDefault(pt))
            {
                string partName = kvp.Key;

                int paletteCount = this.GetPartPaletteCount(pt, partName);

                for (int i = 0; i < paletteCount; i++)
                {
                    string defaultPaletteName = this.GetDefaultPalette(pt, partName, i);

                    string paletteName = CI.GetPalette(pt, partName, i) ?? defaultPaletteName;

                    if ((i < mixed.GetPalette().Count && !string.IsNullOrEmpty(mixed.GetPalette()[i]) && string.IsNullOrEmpty(paletteName)))
                    {
                        continue;
                    }

                    mixed.SetPaletteInfo(i, paletteName, defaultPaletteName);
                }
            }
        }
        
        return mixed;
    }


    /// <summary>
    /// Adds up palettePixelCount per slot across the metadata of every worn part, defaults included
    /// because GetPart is used, then divides by unit and rounds. Example: 300 and 440 in slot 0
    /// with unit 100 give round(7.4) = 7.
    /// </summary>
    public List<int> GetPalettePixelCount(int unit = 1)
    {
        List<int> list = new List<int>();
        foreach (PartType pt in System.Enum.GetValues(typeof(PartType)))
        {
            foreach (var kvp in CI.GetPart(pt))
            {
                string partName = kvp.Key;

                foreach (LiaMetaInfo lt in GetPartLiaMeta(pt, partName))
                {
                    if (lt.palettePixelCount == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < lt.palettePixelCount.Count; i++)
                    {
                        list.EnsureArraySize(i + 1); 
                        list[i] += lt.palettePixelCount[i];
                    }
                }
            }
        }

        if (unit != 1)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = Mathf.RoundToInt(list[i] / (float)unit);
            }
        }

        return list;
    }

    /// <summary>
    /// Dispatches by part type. Types other than Body, Face and Skin return null rather than an
    /// empty list.
    /// </summary>
    public List<LiaMetaInfo> GetPartLiaMeta(PartType partType, string partName)
    {
        switch (partType)
        {
            case PartType.Body:
                return GetBodyPartLiaMeta(partName);
            case PartType.Face:
                return GetFacePartLiaMeta(partName);
            case PartType.Skin:
                return GetSkinPartLiaMeta(partName);
        }
        return null;
    }

    /// <summary>
    /// For each material on the part's renderer, adds the metadata under its original name, then
    /// sub-layers named name&amp;1, name&amp;2 and so on up to the first missing index. A material
    /// without metadata adds nothing, sub-layers included. A part with no child transform yields an
    /// empty list.
    /// </summary>
    private List<LiaMetaInfo> GetBodyPartLiaMeta(string partName)
    {
        List<LiaMetaInfo> list = new List<LiaMetaInfo>();

        var tr = GetPartTransform(partName);
        if (tr == null)
        {
            return list;
        }
        var smr = tr.GetComponent<SkinnedMeshRenderer>();

        foreach (var mat in smr.materials)
        {
            string originalMatName = GetOriginalMaterialName(mat.name);
            LiaMetaInfo bilmi = LiaManager.GetLiaMeta(originalMatName);

            if (bilmi == null)
            {
                continue;
            }

            list.Add(bilmi);
            int i = 1;
            while (true)
            {
                string subMaterialName = originalMatName + "&" + i; 
                LiaMetaInfo silmi = LiaManager.GetLiaMeta(subMaterialName);
                if (silmi == null)
                {
                    break;
                }
                list.Add(silmi);
                ++i;
            }
        }

        return list;
    }

    /// <summary>
    /// Returns at most one entry: the metadata of the skin part's asset, or an empty list when the
    /// part is not worn or has no metadata.
    /// </summary>
    public List<LiaMetaInfo> GetSkinPartLiaMeta(string partName)
    {
        List<LiaMetaInfo> list = new List<LiaMetaInfo>();
        string assetName = this.composeInfo.GetPart(PartType.Skin, partName);
        if (assetName == null)
        {
            return list;
        }
        var lmi = LiaManager.GetLiaMeta(assetName);
        if (lmi == null)
        {
            return list;
        }
        list.Add(lmi);
        return list;
    }

    /// <summary>
    /// Looks up the face element for this part's asset with the "default" expression, so the
    /// palette data does not depend on the expression currently shown.
    /// </summary>
    public List<LiaMetaInfo> GetFacePartLiaMeta(string partName)
    {
        List<LiaMetaInfo> list = new List<LiaMetaInfo>();
        string assetName = this.composeInfo.GetPart(PartType.Face, partName);
        if (assetName == null)
        {
            return list;
        }
        var lt = LiaManager.GetLiaMeta(Lia.LiaFaceElementName(assetName, "default", partName ));
        if (lt == null)
        {
            return list;
        }
        list.Add(lt);
        return list;
    }

    /// <summary>
    /// Stores the offset and pushes it to the face material at once. With no face material yet, the
    /// offset is kept and applied when one is bound.
    /// </summary>
    public void SetEyeDirection(Vector2 eyeDirection)
    {
        this.eyeDirection = eyeDirection;
        ApplyEyeDirection();
    }

    #region compose

    /// <summary>
    /// The live, editable description of parts, palettes, expressions and skin tone. Apply works on
    /// a clone, and ApplyAsync clears the dirty flags on this instance after a run completes.
    /// </summary>
    private AvatarComposeInfo composeInfo = new AvatarComposeInfo();

    /// <summary>
    /// Maps part names to transforms inside prefabs instantiated for the current apply.
    /// PreparePrefabInstances fills it and ApplyAsync clears it at the start of the next run.
    /// GetPartTransformOnLoading prefers it over the live children.
    /// </summary>
    private Dictionary<string, Transform> partNameToTransformMap = new Dictionary<string, Transform>();
    /// <summary>
    /// Particle emitter objects pulled out of loaded prefabs and waiting to be attached to this
    /// skeleton. ClearUnusedPrefabInstanceParts destroys the ones that were not attached.
    /// </summary>
    private DicList<string, ParticleEmitterAndParentName> assetNameToParticleEmittersMap = new DicList<string, ParticleEmitterAndParentName>();

    /// <summary>
    /// obj is the emitter's holder object. parentName is the name of the bone that held it in the
    /// prefab, used to find the same bone here.
    /// </summary>
    private class ParticleEmitterAndParentName
    {
        public string parentName;
        public GameObject obj;
    }

    /// <summary>
    /// Layers composited over each body part's texture, coming from skin parts and from
    /// sub-materials of other body parts. Keys are the body part names the layers target, and each
    /// list is in stacking order.
    /// </summary>
    private DicList<string, LiaAvatarTextureComposeElement> bodyPartToOnskin = new DicList<string, LiaAvatarTextureComposeElement>();

    /// <summary>
    /// True for a body part whose on-skin layer list changed since the previous apply.
    /// CheckMaterialChange then recomposes its texture even when the part itself did not change.
    /// </summary>
    private Dictionary<string, bool> bodyPartDirtyByOnskin = new Dictionary<string, bool>();

    /// <summary>
    /// Compose results keyed by part name followed by original material name, plus the eyeball,
    /// eyeballsh and eyeballhl entries for the face.
    /// </summary>
    private Dictionary<string, LiaComposeResult> matToTextureMap = new Dictionary<string, LiaComposeResult>();

    /// <summary>
    /// Shader name overrides keyed by the body part a material's metadata relates to. UpdateShader
    /// passes them to Shader.Find.
    /// </summary>
    private Dictionary<string, string> partToShaderNameMap = new Dictionary<string, string>();


    /// <summary>
    /// Fills every required body part missing from the compose info with the gender's default
    /// asset. For w, only fc takes the face default; for any other gender, both fc and hr do. Parts
    /// already present, even defaults, are left alone.
    /// </summary>
    void EnsureRequiredPart()
    {
        foreach (var partName in Part.requiredBodyParts)
        {

            if (!composeInfo.ContainsPart(PartType.Body, partName))
            {
                if (this.gender == Gender.w)
                {
                    if (partName == "fc")
                    {
                        this.composeInfo.SetPart(PartType.Body, partName, GetFaceDefaultAssetName());
                    }
                    else
                    {
                        this.composeInfo.SetPart(PartType.Body, partName, GetDefaultAssetName());
                    }
                }
                else
                {
                    if (partName == "fc" || partName == "hr")
                    {
                        this.composeInfo.SetPart(PartType.Body, partName, GetFaceDefaultAssetName());
                    }
                    else

                    {
                        this.composeInfo.SetPart(PartType.Body, partName, GetDefaultAssetName());
                    }
                }

            }
        }
    }

    /// <summary>
    /// Inactive instances of the part prefabs loaded in the current apply, keyed by asset name.
    /// ApplyPartModel takes parts out of them and the rest is destroyed afterwards. An entry is
    /// null when the load was not a GameObject.
    /// </summary>
    private Dictionary<string, GameObject> assetNameToPrefabInstanceMap = new Dictionary<string, GameObject>();

    /// <summary>
    /// Destroys every remaining prefab instance, along with each emitter object
    /// AttachParticleEmitter did not claim. Claimed emitters were already removed from their lists,
    /// so they survive.
    /// </summary>
    void ClearUnusedPrefabInstanceParts()
    {
        foreach (var kvp in this.assetNameToPrefabInstanceMap)
        {
            UnityEngine.Object.Destroy(kvp.Value);
            
        }
        this.assetNameToPrefabInstanceMap.Clear();


        foreach(var list in assetNameToParticleEmittersMap){
            foreach (var pe in list.Value){
                GameObject.Destroy(pe.obj);
            }
            list.Value.Clear();
        }
        assetNameToParticleEmittersMap.Clear();
    }

    /// <summary>
    /// A part named with _forTattoo has no node of its own, so the node named by its first two
    /// characters is taken and renamed to the full part name, letting later lookups by that name
    /// find it. Example: for "lb_forTattoo" the "lb" node is taken and renamed.
    /// </summary>
    Transform GetPartTransformFromPrefab(GameObject prefabInstance, String partName)
    {
        if (partName.Contains("_forTattoo"))
        {
            Transform tmpTransform = prefabInstance.transform.Find(partName.Substring(0, 2));
            tmpTransform.name = partName;
            return tmpTransform;
        }
        else
        {
            return prefabInstance.transform.Find(partName);
        }
    }

    /// <summary>
    /// Transform.Find with a plain name searches only immediate children, so part nodes must sit
    /// directly under the avatar.
    /// </summary>
    public Transform GetPartTransform(string partName)
    {
        return this.transform.Find(partName);
    }

    /// <summary>
    /// During an apply, parts not yet grafted live inside prefab instances. This returns that
    /// pending transform when there is one and the current child otherwise.
    /// </summary>
    private Transform GetPartTransformOnLoading(string partName)
    {
        Transform tr;
        return partNameToTransformMap.TryGetValue(partName, out tr) ? tr : GetPartTransform(partName);
    }

    /// <summary>
    /// Rebuilds bodyPartToOnskin for the given compose info and records for each body part whether
    /// its layer list differs from the previous one. Skin parts come first, in GetSortedSkinPart
    /// order, so they stack in that order. After them come body sub-materials (name&amp;1,
    /// name&amp;2, …) that declare a related body part. A non-null palette argument replaces every
    /// part's own palette.
    /// </summary>
    public void PrepareOnskinInfoAndMakeSureLiaMetaCached(AvatarComposeInfo ci, List<string> palette = null)
    {
        bodyPartDirtyByOnskin.Clear();

        DicList<string, LiaAvatarTextureComposeElement> assetMap = new DicList<string, LiaAvatarTextureComposeElement>();




        var sortedSkinParts = ci.GetSortedSkinPart();


        foreach (var kvp in sortedSkinParts)
        {
            string partName = kvp.Key;
            string assetName = kvp.Value;

            LiaMetaInfo lmi = LiaManager.GetLiaMeta(assetName);
            if (lmi == null)
            {
                continue;
            }

            string onTo = lmi.GetRelatedBodyPartName();

            if (onTo == null)
            {
                continue;
            }

            // The briefs layer is dropped when the pending or current lower-body part carries
            // DefaultBriefOffInfo.
            if (partName == Part.BRIEFS)
            {
                var trUb = this.GetPartTransformOnLoading(Part.LOWER_BODY);
                if (trUb != null && trUb.GetComponent<DefaultBriefOffInfo>() != null)
                {
                    continue;
                }
            }


            var paletteOfParts = palette != null ? palette : ci.GetPalette(PartType.Skin, partName);

            // Palettes are cloned so later edits to the compose info cannot change the stored list
            // that the next apply compares against.
            assetMap.Add(onTo, new LiaAvatarTextureComposeElement(assetName, paletteOfParts == null ? null : paletteOfParts.Clone()));
        }

        foreach (var kvp in ci.GetPart(PartType.Body))
        {
            string partName = kvp.Key;
            var tr = GetPartTransformOnLoading(partName);
            if (tr == null)
            {
                continue;
            }

            if (tr.GetComponent<SkinnedMeshRenderer>() == null)
            {
                continue;
            }

            foreach (var mat in tr.GetComponent<SkinnedMeshRenderer>().materials)
            {
                string originalMatName = GetOriginalMaterialName(mat.name);

                // Indices are tried from 1 upward and stop at the first missing one. A
                // sub-material without a related body part is skipped but does not end the scan.
                for (int i = 1; ; ++i)
                {
                    string subMaterialName = originalMatName + "&" + i;
                    LiaMetaInfo silmi = LiaManager.GetLiaMeta(subMaterialName);

                    if (silmi == null)
                    {
                        break;
                    }

                    string onTo = silmi.GetRelatedBodyPartName();

                    if (onTo == null)
                    {
                        continue;
                    }

                    var paletteOfParts = palette != null ? palette : ci.GetPalette(PartType.Body, partName);

                    assetMap.Add(onTo, new LiaAvatarTextureComposeElement(subMaterialName, paletteOfParts == null ? null : paletteOfParts.Clone()));
                }
            }
        }

        // This comparison runs before the map is replaced, so each body part is compared with the
        // previous apply's layers.
        foreach (var part in ci.GetPart(PartType.Body))
        {
            bodyPartDirtyByOnskin[part.Key] = !IsEqualForPart(part.Key, bodyPartToOnskin, assetMap);
        }

        bodyPartToOnskin = assetMap;

        // Each face element lookup is made only so its metadata is cached before the texture step,
        // and the result is discarded.
        foreach (var facePart in ci.GetPart(PartType.Face))
        {
            LiaManager.GetLiaMeta(Lia.LiaFaceElementName(facePart.Value, "default", facePart.Key));
        }
    }

    /// <summary>
    /// Two lists match when both lack the part, or when both hold the same number of layers with
    /// equal full asset names and equal palettes in the same order. _forTattoo parts are compared
    /// under their two-character base name, the same key FillTextureRequest uses.
    /// </summary>
    private static bool IsEqualForPart(string partName, DicList<string, LiaAvatarTextureComposeElement> assetMapOld, DicList<string, LiaAvatarTextureComposeElement> assetMapNew)
    {

        if (partName.Contains("_forTattoo"))
        {
            partName = partName.Substring(0, 2);
        }

        bool oldContainsPartName = assetMapOld.ContainsKey(partName);
        bool newContainsPartName = assetMapNew.ContainsKey(partName);

        if (!oldContainsPartName && newContainsPartName ||
            oldContainsPartName && !newContainsPartName)
        {
            return false;
        }

        if (!oldContainsPartName && !newContainsPartName)
        {
            return true;
        }

        List<LiaAvatarTextureComposeElement> assetListOld = assetMapOld[partName];
        List<LiaAvatarTextureComposeElement> assetListNew = assetMapNew[partName];

        if (assetListOld.Count != assetListNew.Count)
        {
            return false;
        }

        if (assetListOld.Count == 0 && assetListNew.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < assetListOld.Count; i++)
        {
            LiaAvatarTextureComposeElement assetOld = assetMapOld[partName, i];
            LiaAvatarTextureComposeElement assetNew = assetMapNew[partName, i];

            if (assetOld.GetAssetFullName() != assetNew.GetAssetFullName())
            {
                return false;
            }

            if (!Util.IsListEqual(assetOld.palette, assetNew.palette))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Eyeshadow, eyeliner and mascara follow the eyelid's expression so they move with it. Every
    /// other face part uses its own expression.
    /// </summary>
    private string GetFacialExpression(AvatarComposeInfo ci, string facePartName)
    {
        switch (facePartName)
        {
            case "eyeshadow":
            case "eyeliner":
            case "mascara":
                return ci.GetFacialExpression("eyelid");
        }
        return ci.GetFacialExpression(facePartName);
    }

    /// <summary>
    /// Starts one async compose per body-part material and stores the request under partName +
    /// originalMatName. Outside icon mode, parts without texture, palette or shader changes are
    /// skipped. A material's layers are the on-skin layers, then the material itself, then for fc
    /// the face parts in Part.facePartsOrderForFace order. Eye elements are composed separately
    /// under their own keys.
    /// </summary>
    MatToTextureRequestMap FillTextureRequest(AvatarComposeInfo ci, bool permanentTexture, bool isForIcon = false, List<string> palettes = null, bool disableLayersForIconRGB = false, int disablePaletteIdxStart = int.MaxValue, Color? backgroundColor = default(Color?)){
        MatToTextureRequestMap matToTextureRequest = new MatToTextureRequestMap();

        foreach (var kvp in ci.GetPart(PartType.Body))
        {
            string partName = kvp.Key;

            if (!isForIcon)
            {
                if (!this.CheckMaterialChange(ci, partName).HasAnyChange())
                {
                    continue;
                }
            }

            Transform tr = GetPartTransformOnLoading(partName);

            if (tr == null)
            {
                continue;
            }

            SkinnedMeshRenderer smr = tr.GetComponent<SkinnedMeshRenderer>();

            if (smr == null)
            {
                continue;
            }

            List<LiaAvatarTextureComposeElement> onskin = null;

            if (partName.Contains("_forTattoo"))
            {
                bodyPartToOnskin.TryGetValue(partName.Substring(0, 2), out onskin);
            }
            else
            {
                bodyPartToOnskin.TryGetValue(partName, out onskin);
            }


            foreach (Material mat in smr.materials)
            {
                string originalMatName = GetOriginalMaterialName(mat.name);

                List<LiaAvatarTextureComposeElement> onMaterialList = new List<LiaAvatarTextureComposeElement>();

                if (onskin != null)
                {
                    LiaMetaInfo bilmi = LiaManager.GetLiaMeta(originalMatName);
                    // For lb, the briefs layer gets a palette: the palettes argument first, then
                    // lb's first palette slot in the compose info, then the material's first
                    // default palette. The result is written into the live compose info's briefs
                    // palette, not into the clone being applied.
                    if (partName == "lb")
                    {
                        for (int i = 0; i < onskin.Count; i++)
                        {
                            if (onskin[i].asset == "w_def_lb=trt")
                            {
                                if (!palettes.IsNullOrEmpty() && palettes[0] != null)
                                {
                                    onskin[i].palette = new List<String> { palettes[0] };
                                }
                                else if (!ci.GetPalette(PartType.Body, partName, 0).IsNullOrEmpty())
                                {
                                    onskin[i].palette = new List<String> { ci.GetPalette(PartType.Body, partName, 0) };
                                }
                                else
                                {
                                    if (bilmi != null && !bilmi.paletteNames.IsNullOrEmpty())
                                    {
                                        onskin[i].palette = new List<String> { bilmi.paletteNames[0] };
                                    }
                                }
                                CI.SetPalette(PartType.Skin, Part.BRIEFS, onskin[i].palette);

                            }
                        }
                    }

                    if (bilmi != null)
                    {
                        // On-skin layers are added only when the material's metadata relates to
                        // the part's two-character base name. For _forTattoo parts only layers
                        // whose asset contains "=t" and contains neither "slb" nor "sub", and is
                        // not the briefs asset, are kept.
                        if (bilmi.GetRelatedBodyPartName() == partName.Substring(0, 2))
                        {
                            if (partName.Contains("_forTattoo"))
                            {
                                for (int i = 0; i < onskin.Count; i++)
                                {
                                    if (onskin[i].asset != "w_def_lb=trt" && !onskin[i].asset.Contains("slb") && !onskin[i].asset.Contains("sub") && onskin[i].asset.Contains("=t"))
                                    {
                                        onMaterialList.Add(onskin[i]);
                                    }
                                }
                            }
                            else
                            {
                                onMaterialList.AddRange(onskin);
                            }
                        }
                    }
                }

                // The material's own layer goes after any on-skin layers, so they sit at the front
                // of the list.
                onMaterialList.Add(
                    new LiaAvatarTextureComposeElement(
                        originalMatName,
                        palettes != null ? palettes : ci.GetPalette(PartType.Body, partName)
                    )
                );

                if (partName == "fc")
                {
                    for (int i = 0; i < Part.facePartsOrderForFace.Count; i++)
                    {
                        var facePartName = Part.facePartsOrderForFace[i];
                        var assetName = ci.GetPart(PartType.Face, facePartName);
                        if (assetName != null)
                        {
                            onMaterialList.Add(new LiaAvatarTextureComposeElement(assetName,
                                GetFacialExpression(ci, facePartName),
                                facePartName,
                                palettes != null ? palettes :ci.GetPalette(PartType.Face, facePartName)));
                        }
                    }


                    // Every separate eye element takes its asset from the eyeball part and its
                    // expression from the eyeball, so all of them change together.
                    var facialExpression = ci.GetFacialExpression("eyeball");

                    foreach (var facePartName in Part.facePartSeperateElements)
                    {
                        var assetName = ci.GetPart(PartType.Face, "eyeball");
                        if (assetName != null)
                        {
                            bool eyeOnly = false;
                            Rect? eyeNative = null;
                            var paletteOfParts = palettes;
                            if (facePartName == "eyeball")
                            {
                                // For the eyeonly and transparentBody skin tones, the eyeball is
                                // composed in eye-only mode as a permanent texture. The palette
                                // override is dropped when no eyeball was chosen explicitly.
                                // Because permanentTexture is the method's parameter, every
                                // compose after this one in the same call is permanent too.
                                if (GetSkinTone() == "eyeonly" || GetSkinTone() == "transparentBody")
                                {
                                    // Both branches pass the same rectangle. Only the eyeball
                                    // element gets it; the other eye elements get null.
                                    eyeNative = new Rect(0.25f, 0.5f, 0.5f, 0.25f);
                                    permanentTexture = true;
                                    eyeOnly = true;

                                    if (GetPartIgnoringDefault(PartType.Face, "eyeball").IsNullOrEmpty())
                                    {
                                        paletteOfParts = null;
                                    }
                                }
                                else
                                {
                                    eyeNative = new Rect(0.25f, 0.5f, 0.5f, 0.25f);
                                }

                            }

                            matToTextureRequest[facePartName] = LiaAvatarTextureComposer.ComposeAsync(ci.GetSkinTone(),
                                new LiaAvatarTextureComposeElement(assetName,
                                                                 facialExpression,
                                                                 facePartName,
                                                                 paletteOfParts != null ? paletteOfParts : ci.GetPalette(PartType.Face, facePartName)),
                                                                 permanentTexture, null, false, int.MaxValue, eyeNative, eyeOnly);
                        }
                    }
                }


                string tSkinTone;

                // _forTattoo parts are composed on the transparent skin tone, so only their layers
                // show.
                if (partName.Contains("_forTattoo"))
                {
                    tSkinTone = "transparent";
                }
                else
                {
                    tSkinTone = ci.GetSkinTone();
                }

                matToTextureRequest[partName + originalMatName] = LiaAvatarTextureComposer.ComposeAsync(tSkinTone,
                    onMaterialList, permanentTexture, backgroundColor, disableLayersForIconRGB,
                    disablePaletteIdxStart);

            }
        }

        return matToTextureRequest;
    }

    /// <summary>
    /// Waits for every request, then copies each result into matToTextureMap. ApplyAsync clears the
    /// map first, so it holds only this run's results.
    /// </summary>
    IEnumerator PrepareTexture(AvatarComposeInfo ci, bool permanentTexture)
    {
        MatToTextureRequestMap matToTextureRequest = FillTextureRequest(ci, permanentTexture);

        while (!matToTextureRequest.isDone)
        {
            yield return 0;
        }

        foreach (var kvp in matToTextureRequest)
        {
            matToTextureMap[kvp.Key] = kvp.Value.asset;
        }
    }

    /// <summary>
    /// Always composes permanent textures and includes every body part whatever its dirty state,
    /// passing the icon options through. Results go into the same matToTextureMap that
    /// ApplyTextureChangesForIcon reads.
    /// </summary>
    public IEnumerator PrepareTextureForIcon(AvatarComposeInfo ci, Color? backgroundColor,
        List<string> palettes = null, bool disableLayersForIconRGB = false,
        int disablePaletteIdxStart = int.MaxValue){
        MatToTextureRequestMap matToTextureRequest = FillTextureRequest(ci, true, true, palettes, disableLayersForIconRGB, disablePaletteIdxStart, backgroundColor);

        while (!matToTextureRequest.isDone)
        {
            yield return 0;
        }

        foreach (var kvp in matToTextureRequest)
        {
            matToTextureMap[kvp.Key] = kvp.Value.asset;
        }
    }

    /// <summary>
    /// For each dirty body part, swaps in the new mesh and moves its particle emitters, then
    /// rebuilds the render-order list over every body part now worn. Returns false when nothing was
    /// dirty, which also tells ApplyAsync to skip pruning jiggle chains.
    /// </summary>
    bool ApplyBodyPartChanges(AvatarComposeInfo ci)
    {
        if (!ci.GetPartDirty(PartType.Body).IsNullOrEmpty())
        {
            foreach (var bodyPartName in ci.GetPartDirty(PartType.Body).Keys)
            {
                var toPartName = ci.GetPart(PartType.Body, bodyPartName);

                ApplyPartModel(bodyPartName, toPartName);

                DetachParticleEmitter(bodyPartName);

                AttachParticleEmitter(ci, bodyPartName);
            }

            Dictionary<string, string>.KeyCollection keys = ci.GetPart(PartType.Body).Keys;


            refreshOrderingParts.Clear();

            renderQueue.RegisterTracingBodyPartNames(keys);

            foreach (var bodyPartName in keys)
            {
                Transform part = GetPartTransform(bodyPartName);
                if (part != null)
                {
                    SkinnedMeshRenderer smr = part.GetComponent<SkinnedMeshRenderer>();
                    refreshOrderingParts.Add(new Pair<string, SkinnedMeshRenderer>(bodyPartName, smr));
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys the current child of that name, then takes the pending transform out of its prefab
    /// instance, reparents it under this avatar keeping its local transform, tags it with
    /// PartProperty, grafts its jiggle chains and rebinds its bones. A null asset name only removes
    /// the part. SetParent(null) comes before Destroy because Destroy takes effect at the end of
    /// the frame, and a same-named child would still be found until then.
    /// </summary>
    void ApplyPartModel(String partName, String assetName)
    {
        var tr = GetPartTransform(partName);

        if (tr != null)
        {
            tr.SetParent(null);
            GameObject.Destroy(tr.gameObject);
        }

        if (assetName == null)
        {
            return;
        }

        GameObject prefabInstance = assetNameToPrefabInstanceMap[assetName];

        if (prefabInstance == null)
        {
            return;
        }

        Transform partTransform;
        if (!partNameToTransformMap.TryGetValue(partName, out partTransform))
        {
            return;
        }

        // The ft prefab's Animator avatar replaces this one's. The position is saved and restored
        // around the swap, and the enabled animation controller is told about the change.
        if (partName == "ft")
        {
            Vector3 pos = this.transform.position;
            this.GetComponent<Animator>().avatar = prefabInstance.GetComponent<Animator>().avatar;
            AnimationController ac = this.GetEnabledAnimationController();
            ac.NotifyAvatarChange();
            this.transform.position = pos;
        }

        var smr = partTransform.GetComponent<SkinnedMeshRenderer>();
        if (smr != null)
        {
            Util.SetParentPreservingLocalTransform(partTransform, this.transform);

            var partProperty = partTransform.gameObject.AddComponent<PartProperty>();
            partProperty.assetName = assetName;
            partProperty.originalPrefab = prefabInstance;

            var jiggleBoneRoots = GetPhysicalJiggleBoneRoots(prefabInstance.transform);

            ApplyNewJiggleBone(assetName, jiggleBoneRoots);

            this.SetBone(smr);
        }

        // For lb, the foot distance limiter is enabled with the part's knee and foot limits when
        // it carries FeetDistLimitInfo, and disabled otherwise.
        if (partName == "lb")
        {
            var flli = partTransform.GetComponent<FeetDistLimitInfo>();
            if (flli != null)
            {
                GetComponent<AvatarFootDistanceLimiter>().enable = true;
                GetComponent<AvatarFootDistanceLimiter>().maxDistOfKnees = flli.maxKneeDist;
                GetComponent<AvatarFootDistanceLimiter>().maxDistOfFeet = flli.maxFeetDist;
            }
            else
            {
                GetComponent<AvatarFootDistanceLimiter>().enable = false;
            }
        }
    }

    /// <summary>
    /// Fallback blend-shape ramp length in milliseconds; SetBlendShapeWeight divides it by 1000.
    /// </summary>
    public float MorphDuration
    {
        get { return morphDuration; }
        set { morphDuration = value; }
    }

    /// <summary>
    /// Running blend-shape ramp per shape index. A new target stops the old ramp, so two ramps
    /// never write the same index.
    /// </summary>
    Dictionary<int, Coroutine> curMorphCoroutine = new Dictionary<int, Coroutine>();
    private float morphDuration = 0.0f;
    /// <summary>
    /// The ramp length comes from the morph's own duration, else from a non-zero defaultDuration,
    /// else from MorphDuration, all in milliseconds. A null morph ramps the shape to 0. Example:
    /// weight 80, morph duration 0 and defaultDuration 200 ease from the current weight to 80 over
    /// 0.2.
    /// </summary>
    void SetBlendShapeWeight(SkinnedMeshRenderer skinnedMeshRenderer, int index, Morph morphInfo, float defaultDuration = 0f)
    {
        Coroutine crn;
        if (this.curMorphCoroutine.TryGetValue(index, out crn))
        {
            this.StopCoroutine(crn);
        }

        float goalValue = 0f;
        float duration = ((defaultDuration != 0f) ? defaultDuration : this.MorphDuration);
        if (morphInfo != null)
        {
            goalValue = morphInfo.weight;

            if (morphInfo.duration != 0f)
            {
                duration = morphInfo.duration;
            }
        }


        var from = skinnedMeshRenderer.GetBlendShapeWeight(index);

        Coroutine cr = this.curMorphCoroutine[index] = Util.RollUp(this, duration / 1000f, from, goalValue,
        (v) =>
        {
            skinnedMeshRenderer.SetBlendShapeWeight(index, v);
        },
        null,
        Util.EasedInOutValue);


    }

    /// <summary>
    /// Replaces each bone of the grafted mesh with the same-named bone of this skeleton, leaving
    /// names with no match out of the new array. The root bone is looked up the same way, by name.
    /// </summary>
    void SetBone(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        List<Transform> bones = new List<Transform>();

        for (int i = 0; i < skinnedMeshRenderer.bones.Length; i++)
        {
            if (childListByName.ContainsKey(skinnedMeshRenderer.bones[i].name))
            {
                bones.Add(childListByName[skinnedMeshRenderer.bones[i].name]);
            }
        }

        Transform root = childListByName[skinnedMeshRenderer.rootBone.name];

        skinnedMeshRenderer.bones = bones.ToArray();
        skinnedMeshRenderer.rootBone = root;
    }

    /// <summary>
    /// Destroys the holder object, the emitter's parent, of every emitter under this avatar that
    /// lists the part among its targets.
    /// </summary>
    void DetachParticleEmitter(String detachPartName)
    {
        ParticleEmitter[] pes = GetComponentsInChildren<ParticleEmitter>();

        foreach (ParticleEmitter pe in pes)
        {
            if (pe.targetParts.Contains(detachPartName))
            {
                GameObject.Destroy(pe.transform.parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Activates each stored emitter object of the part's asset. When an emitter targets this part
    /// and its prefab parent bone exists here, it is moved onto that bone with its local pose kept
    /// and its targets narrowed to this part alone. Claimed entries leave the list, so
    /// ClearUnusedPrefabInstanceParts will not destroy them.
    /// </summary>
    void AttachParticleEmitter(AvatarComposeInfo ci, String attachPartName)
    {
        String assetName = ci.GetPart(PartType.Body, attachPartName);
        if (assetName == null)
        {
            return;
        }

        List<ParticleEmitterAndParentName> peList;

        if (!assetNameToParticleEmittersMap.TryGetValue(assetName, out peList))
        {
            return;
        }

        List<ParticleEmitterAndParentName> removeList = new List<ParticleEmitterAndParentName>();

        foreach (ParticleEmitterAndParentName aNP in peList)
        {

            aNP.obj.SetActive(true);


            ParticleEmitter pe = aNP.obj.GetComponentInChildren<ParticleEmitter>();

            if (pe.targetParts.Contains(attachPartName))
            {
                if (childListByName.ContainsKey(aNP.parentName))
                {
                    Transform parentTr = childListByName[aNP.parentName];

                    Util.SetParentPreservingLocalTransform(aNP.obj.transform, parentTr);

                    pe.targetParts.Clear();
                    pe.targetParts.Add(attachPartName);

                    removeList.Add(aNP);
                }
            }
        }

        removeList.ForEach(o => peList.Remove(o));
    }

    /// <summary>
    /// A changed part or skin tone needs a new shader, and a changed palette needs new parameters.
    /// The texture is recomposed for either of those, for the part's own texture flag, or when its
    /// on-skin layers changed.
    /// </summary>
    private MaterialChangeInfo CheckMaterialChange(AvatarComposeInfo ci, string partName)
    {
        MaterialChangeInfo mci = new MaterialChangeInfo();
        mci.shaderChange = ci.IsPartDirty(PartType.Body, partName) || ci.IsSkinToneDirty();
        mci.paletteChange = ci.IsPaletteDirty(PartType.Body, partName);

        bool dirtyValue;

        mci.textureChange = mci.shaderChange || mci.paletteChange || ci.IsTextureDirty(PartType.Body, partName) || (bodyPartDirtyByOnskin.TryGetValue(partName, out dirtyValue) && dirtyValue);

        return mci;
    }


    /// <summary>
    /// Pairs a material instance with its original name and the name of its renderer's GameObject,
    /// so SetShaderColor can pick out hair materials without reparsing names.
    /// </summary>
    private struct MaterialInfo
    {
        public Material mat;

        string _originalMaterialName;
        string _bodyPartName;

        public MaterialInfo(Material mat, SkinnedMeshRenderer smr)
        {
            this.mat = mat;
            this._originalMaterialName = LayeredAvatar.GetOriginalMaterialName(mat.name);
            this._bodyPartName = smr.name;
        }

        public string originalMaterialName
        {
            get { return this._originalMaterialName; }
        }

        public string bodyPartName
        {
            get { return this._bodyPartName; }
        }
    }

    public struct MaterialChangeInfo
    {
        public bool textureChange;
        public bool paletteChange;
        public bool shaderChange;
        /// <summary>
        /// True when any of the three flags is set. FillTextureRequest and ApplyTextureChanges skip
        /// parts for which it is false.
        /// </summary>
        public bool HasAnyChange()
        {
            return textureChange || paletteChange || shaderChange;
        }
    }

    private List<MaterialInfo> cachedMaterials = new List<MaterialInfo>();
    /// <summary>
    /// Applies shader, parameter and texture updates to changed parts, then snapshots every
    /// material now on the avatar so the property setters reach them.
    /// </summary>
    void ApplyTextureChanges(AvatarComposeInfo ci)
    {
        foreach (var kvp in ci.GetPart(PartType.Body))
        {
            string partName = kvp.Key;

            MaterialChangeInfo mci = this.CheckMaterialChange(ci, partName);

            if (mci.HasAnyChange())
            {
                ApplyBodyPartTextureChange(partName, mci, ci);
            }
        }

        cachedMaterials.Clear();
        foreach (var smr in this.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            foreach (var mat in smr.materials)
            {
                cachedMaterials.Add(new MaterialInfo(mat, smr));
            }
        }
    }

    /// <summary>
    /// Forces palette and texture updates on every body part without rebuilding shaders. The
    /// textures come from matToTextureMap, which PrepareTextureForIcon filled.
    /// </summary>
    public void ApplyTextureChangesForIcon(AvatarComposeInfo ci)
    {
        foreach (var kvp in ci.GetPart(PartType.Body))
        {
            string partName = kvp.Key;

            MaterialChangeInfo mci = new MaterialChangeInfo() { paletteChange = true, textureChange = true };

            ApplyBodyPartTextureChange(partName, mci, ci);
        }
    }

    /// <summary>
    /// Returns true as soon as any worn part of any type has at least one palette slot.
    /// </summary>
    public bool CheckExistPTextureForIcon(AvatarComposeInfo ci)
    {
        foreach (PartType pt in System.Enum.GetValues(typeof(PartType)))
        {
            foreach (var kvp in ci.GetPart(pt))
            {
                string partName = kvp.Key;

                int paletteCount = this.GetPartPaletteCount(pt, partName);

                if (paletteCount > 0)
                {
                    return true;
                }

            }
        }
        return false;
    }

    /// <summary>
    /// True when any body material, apart from names starting with w_def_lb_s, or any skin part has
    /// metadata with colored parts. Body parts are read from the live renderers, so the result
    /// reflects what the last Apply put on screen.
    /// </summary>
    public bool CheckExistCTextureForIcon(AvatarComposeInfo ci)
    {
        //Body
        foreach (var kvp in ci.GetPart(PartType.Body))
        {
            string partName = kvp.Key;

            Transform tr = this.GetPartTransform(partName);

            if (tr != null)
            {
                SkinnedMeshRenderer smr = tr.GetComponent<SkinnedMeshRenderer>();
                foreach (var mat in smr.materials)
                {
                    string originalMatName = GetOriginalMaterialName(mat.name);

                    if (originalMatName.StartsWith("w_def_lb_s"))
                    {
                        continue;
                    }

                    LiaMetaInfo bilmi = LiaManager.GetLiaMeta(originalMatName);

                    if (bilmi == null)
                    {
                        continue;
                    }

                    if (bilmi.coloredPartCount > 0)
                    {
                        return true;
                    }
                }
            }

        }

        foreach (var kvp in ci.GetPart(PartType.Skin))
        {
            var lmi = LiaManager.GetLiaMeta(kvp.Value);

            if (lmi == null)
            {
                continue;
            }

            if (lmi.coloredPartCount > 0)
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// A shader rebuild already writes the parameters, so parameters are written separately only
    /// when the shader stays and only the palette changed.
    /// </summary>
    private void ApplyBodyPartTextureChange(string partName, MaterialChangeInfo materialChangeInfo, AvatarComposeInfo ci)
    {
        Transform tr = GetPartTransform(partName);
        if (tr != null)
        {
            SkinnedMeshRenderer smr = tr.GetComponent<SkinnedMeshRenderer>();
            if (materialChangeInfo.shaderChange)
            {
                UpdateShader(smr);
            }
            else if (materialChangeInfo.paletteChange)
            {
                UpdateShaderParams(smr);
            }

            if (materialChangeInfo.textureChange)
            {
                this.UpdateTextureAndMorph(smr, partName, ci.IsFaceMorphDirty());
            }
        }
    }

    /// <summary>
    /// With force, every renderer is rebuilt even when nothing marked shaders dirty.
    /// </summary>
    public void UpdateShaderIfDirty(bool force = false)
    {
        if (!isShaderDirty && !force)
        {
            return;
        }
        foreach (var smr in this.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            this.UpdateShader(smr);
        }
        isShaderDirty = false;
    }

    /// <summary>
    /// Overrides the shader of every material whose metadata relates to the given body part. It
    /// takes effect at the next rebuild in LateUpdate.
    /// </summary>
    public void SetForceShaderNameByPart(string part, string shaderName)
    {
        partToShaderNameMap[part] = shaderName;
        isShaderDirty = true;
    }

    /// <summary>
    /// For each material, a forced shader name wins. Otherwise the type comes from the metadata for
    /// the current skin tone, or is AlphaTest for _forTattoo parts, and the variant from the rim
    /// flags, two-sidedness and gloss map. Face textures get a variant without rim and have the eye
    /// offsets reapplied. The parameters are written afterwards in every case.
    /// </summary>
    private void UpdateShader(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        foreach (var mat in skinnedMeshRenderer.materials)
        {
            string originalMatName = GetOriginalMaterialName(mat.name);

            LiaMetaInfo lt = LiaManager.GetLiaMeta(originalMatName);

            if (lt == null)
            {
                return;
            }

            if (!StringExtentions.IsNullOrEmpty(lt.GetRelatedBodyPartName()) &&
                this.partToShaderNameMap.ContainsKey(lt.GetRelatedBodyPartName()))
            {
                mat.shader = Shader.Find(partToShaderNameMap[lt.GetRelatedBodyPartName()]);
            }
            else
            {
                ShaderType type;
                if (skinnedMeshRenderer.name.Contains("_forTattoo"))
                {
                    type = ShaderType.AlphaTest;
                }
                else
                {
                    type = lt.GetShaderType(GetSkinTone());
                }


                if (lt.IsFaceTexture())
                {
                    mat.shader = GetShader(type, false, false);
                    ApplyEyeDirection();
                }
                else
                {
                    mat.shader = GetShader(type, hasRim, hasMultiRim, IsTwoSided(lt), lt.hasGlossMap());
                }

                if (type == ShaderType.AlphaTest)
                {
                    if (skinnedMeshRenderer.name.Contains("_forTattoo"))
                    {
                        mat.SetFloat("_ZTest", ((int)ZTest.Off));
                    }
                    else
                    {
                        mat.SetFloat("_ZTest", ((int)_ZTest));
                    }
                }

                if (hasRim || hasMultiRim)
                {
                    if (lt.hasGlossMap())
                    {
                        mat.SetTexture("_GlossTex", lt.GetGlossMap(GetSkinTone(), gender));
                    }
                }

                // For the liponly skin tone, alpha-blend-mask materials get a fixed mask texture
                // from the asset cache.
                if (type == ShaderType.AlphaBlendMask)
                {
                    if(GetSkinTone() == "liponly"){

                        mat.SetTexture("_MaskTex", MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, "liponly#w_skin_fc.png"));
                    }
                }
            }

            UpdateShaderParams(mat, skinnedMeshRenderer.name, lt);
        }
    }

    /// <summary>
    /// Builds a resource path from pieces: a prefix chosen by GlobalSingleton.useToonyRamp, the
    /// type name, _Ambient, then _MultiRim or _Rim, _twoSided, and _Gloss only together with a rim.
    /// Rim flags are dropped when GlobalSingleton.hasRim is false, and AlphaTest becomes AlphaBlend
    /// without alpha-test support. Example: toony ramp, AlphaTest, rim, one-sided, no gloss gives
    /// "Resources/Avatar_" + the AlphaTest name + "_Ambient_Rim".
    /// </summary>
    private static Shader GetShader(ShaderType transparency, bool hasRimLight, bool hasMultiRim, bool twoSided = false, bool hasGlossMap = false)
    {
        hasRimLight = hasRimLight && GlobalSingleton.hasRim;
        hasMultiRim = hasMultiRim && GlobalSingleton.hasRim;
        if (transparency == ShaderType.AlphaTest && !GlobalSingleton.hasAlphaTest)
        {
            transparency = ShaderType.AlphaBlend;
        }
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder(GlobalSingleton.useToonyRamp ? "Resources/Avatar_" : "Resources/AvatarL_");

        sb.Append(ShaderTypeHelper.shaderTypeNames[(int)transparency]);
        sb.Append("_Ambient");

        if (hasMultiRim)
        {
            sb.Append("_MultiRim");
        }
        else if (hasRimLight)
        {
            sb.Append("_Rim");
        }

        if (twoSided)
        {
            sb.Append("_twoSided");
        }

        if (hasRimLight || hasMultiRim)
        {
            if (hasGlossMap)
            {
                sb.Append("_Gloss");
            }
        }

        return Shader.Find(sb.ToString());
    }

    /// <summary>
    /// Uses the first slot of hr's palette from the compose info, falling back to the metadata
    /// defaults, and samples that palette texture at 86% of its width. Returns white when no
    /// palette name or texture is found, which leaves the rim color unchanged.
    /// </summary>
    private Color GetHairRimColorMultiplier(LiaMetaInfo lt)
    {
        string paletteName = null;

        List<string> palette = CI.GetPalette(PartType.Body, "hr");
        if (palette.IsNullOrEmpty())
        {
            palette = lt.paletteNames;
        }

        if (!palette.IsNullOrEmpty())
        {
            // A null first slot falls back to the metadata's first default name.
            paletteName = palette[0] ?? lt.paletteNames[0];
        }

        if (StringExtentions.IsNullOrEmpty(paletteName))
        {
            return Color.white;
        }

        Texture2D paletteTexture = Singleton<LiaPaletteManager>.instance.Get(paletteName);
        if (paletteTexture == null)
        {
            return Color.white;
        }

        return Texture2DExtension.GetPixelAtXRatio(paletteTexture, 0.86f);
    }

    /// <summary>
    /// Writes parameters to each material of the renderer that has LIA metadata.
    /// </summary>
    private void UpdateShaderParams(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        foreach (var mat in skinnedMeshRenderer.materials)
        {
            string originalMatName = GetOriginalMaterialName(mat.name);

            LiaMetaInfo lt = LiaManager.GetLiaMeta(originalMatName);

            if (lt == null)
            {
                return;
            }

            UpdateShaderParams(mat, skinnedMeshRenderer.name, lt);
        }
    }

    /// <summary>
    /// Writes every toon field and a fixed cutoff of 0.9. Rim values are written only while a rim
    /// variant is in use. For hr the rim becomes its Rec. 709 luminance divided by 1.2 in all three
    /// channels. The default (0.545, 0.741, 0.765) gives about 0.701 / 1.2 ≈ 0.584.
    /// </summary>
    private void UpdateShaderParams(Material mat, string gameObjectName, LiaMetaInfo lt)
    {
        mat.SetColor("_Color", _Color);
        mat.SetColor("_HColor", _HColor);
        mat.SetColor("_SColor", _SColor);
        mat.SetFloat("_RampThreshold", _RampThreshold);
        mat.SetFloat("_RampSmooth", _RampSmooth);
        mat.SetFloat("_Cutoff", 0.9f);

        mat.SetColor("_TCP2_AMBIENT_RIGHT", _TCP2_AMBIENT_RIGHT);
        mat.SetColor("_TCP2_AMBIENT_LEFT", _TCP2_AMBIENT_LEFT);
        mat.SetColor("_TCP2_AMBIENT_TOP", _TCP2_AMBIENT_TOP);
        mat.SetColor("_TCP2_AMBIENT_BOTTOM", _TCP2_AMBIENT_BOTTOM);
        mat.SetColor("_TCP2_AMBIENT_FRONT", _TCP2_AMBIENT_FRONT);
        mat.SetColor("_TCP2_AMBIENT_BACK", _TCP2_AMBIENT_BACK);

        if (hasRim || hasMultiRim)
        {
            if (gameObjectName == "hr")
            {
                float gray = (_RimColor.r * 0.2126f + _RimColor.g * 0.7152f + _RimColor.b * 0.0722f) / 1.2f;
                Color hairRimColor = new Color(gray, gray, gray, _RimColor.a);
                mat.SetColor("_RimColor", hairRimColor);
            }
            else
            {
                mat.SetColor("_RimColor", _RimColor);
            }
            mat.SetFloat("_RimMin", _RimMin);
            mat.SetFloat("_RimMax", _RimMax);
        }
    }

    /// <summary>
    /// Writes only to the snapshot taken at the end of the last ApplyTextureChanges. Renderers
    /// added since then get the value from UpdateShaderParams instead.
    /// </summary>
    private void SetShaderFloat(string propertyName, float value)
    {
        for (int i = 0; i < cachedMaterials.Count; i++)
        {
            cachedMaterials[i].mat.SetFloat(propertyName, value);
        }
    }

    /// <summary>
    /// Works like SetShaderFloat, except _RimColor on materials of the hr renderer is multiplied by
    /// the hair palette color per material.
    /// </summary>
    private void SetShaderColor(string propertyName, Color color)
    {
        for (int i = 0; i < cachedMaterials.Count; i++)
        {
            MaterialInfo info = cachedMaterials[i];
            Color materialColor = color;
            if (propertyName == "_RimColor" && info.bodyPartName == "hr")
            {
                LiaMetaInfo lt = LiaManager.GetLiaMeta(info.originalMaterialName);
                if (lt != null)
                {
                    materialColor *= GetHairRimColorMultiplier(lt);
                }
            }
            info.mat.SetColor(propertyName, materialColor);
        }
    }

    /// <summary>
    /// Binds each composed texture to _MainTex through RenderTexturePool. The face material also
    /// gets its three eye textures and their tile and offset, becomes faceMaterial, and ramps its
    /// blend shapes when morphs are dirty. Other alpha-test or alpha-blend materials get their
    /// transparent queue offset at once instead of waiting for the next LateUpdate.
    /// </summary>
    private void UpdateTextureAndMorph(SkinnedMeshRenderer skinnedMeshRenderer, string partName, bool morphDirty)
    {
        foreach (var mat in skinnedMeshRenderer.materials)
        {
            string originalMatName = GetOriginalMaterialName(mat.name);

            LiaMetaInfo lt = LiaManager.GetLiaMeta(originalMatName);

            if (lt == null)
            {
                return;
            }

            if (!matToTextureMap.ContainsKey(partName + originalMatName))
            {
                continue;
            }

            LiaComposeResult composeResult = matToTextureMap[partName + originalMatName];
            RenderTexturePool.SetTextureEx(mat, "_MainTex", composeResult.texture, skinnedMeshRenderer);

            if (partName == "fc")
            {
                LiaComposeResult eyeResult;
                if (matToTextureMap.TryGetValue("eyeball", out eyeResult))
                {
                    RenderTexturePool.SetTextureEx(mat, "_Eyeball", eyeResult.texture, skinnedMeshRenderer);
                    eyeballCoord = eyeResult.GetTextureTileAndOffset();
                    // The eyeball result's blockEyeLookAt parameter decides whether gaze is
                    // blocked. The setter centres the eyes when it turns on.
                    BlockEyeLookAt = eyeResult.extraParameter.Get<bool>("blockEyeLookAt");
                }
                if (matToTextureMap.TryGetValue("eyeballsh", out eyeResult))
                {
                    RenderTexturePool.SetTextureEx(mat, "_Eyeballsh", eyeResult.texture, skinnedMeshRenderer);
                    eyeballshCoord = eyeResult.GetTextureTileAndOffset();
                }
                if (matToTextureMap.TryGetValue("eyeballhl", out eyeResult))
                {
                    RenderTexturePool.SetTextureEx(mat, "_Eyeballhl", eyeResult.texture, skinnedMeshRenderer);
                    eyeballhlCoord = eyeResult.GetTextureTileAndOffset();
                }

                faceMaterial = mat;
                ApplyEyeDirection();

                if (morphDirty)
                {
                    // Without morph data every shape ramps to 0. Otherwise each shape index ramps
                    // to the morph returned for it, using the result's default duration as the
                    // fallback.
                    int blendShapeCount = skinnedMeshRenderer.sharedMesh.blendShapeCount;
                    if (composeResult.morphs == null)
                    {
                        for (int i = 0; i < blendShapeCount; i++)
                        {
                            SetBlendShapeWeight(skinnedMeshRenderer, i, null);
                        }
                    }
                    else
                    {
                        float defaultDuration = composeResult.GetMorphDurationDefault();
                        for (int i = 0; i < blendShapeCount; i++)
                        {
                            SetBlendShapeWeight(skinnedMeshRenderer, i, composeResult.GetMorphInfo(i), defaultDuration);
                        }
                    }
                }
            }
            else if (lt.IsAlphaTestOrAlphaBlend())
            {
                mat.renderQueue = 3000 + renderQueue.OffsetForPart(partName);
            }
        }
    }

    /// <summary>
    /// Handlers that take one argument and route to the transition methods, so repeated names are
    /// ignored there.
    /// </summary>
    private void OnChangeFacialExpression(String expressionName)
    {
        PlayFacialExpressionAnim(e: expressionName);
    }

    private void OnChangeEyeExpression(String expressionName)
    {
        PlayEyeExpressionAnim(e: expressionName);
    }

    private class ChangeEyeDirectionInfo
    {
        public float h;
        public float v;
        public float t;
    }

    /// <summary>
    /// Parses a JSON object with h, v and t, then eases the gaze from its current value to (h, v)
    /// over t. Each step goes through SetEyeDirection, so the face material updates as the gaze
    /// moves.
    /// </summary>
    private void OnChangeEyeDirection(string jsonStr)
    {
        var cebi = JsonMapper.Deserialize<ChangeEyeDirectionInfo>(jsonStr);

        var h = eyeDirection.x;
        var v = eyeDirection.y;

        Util.RollUp(this, cebi.t, new Vector2(h, v), new Vector2(cebi.h, cebi.v), (Vector3 v2) =>
        {
            SetEyeDirection(v2);
        });
    }

    /// <summary>
    /// A value of 1 turns the head look-at on and anything else turns it off, subject to the
    /// setter's ramp and lock.
    /// </summary>
    private void OnLookAtCamera(int lookState)
    {
        var ikLookAt = (lookState == 1);

        if (this.IKLookAt != ikLookAt)
        {
            this.IKLookAt = ikLookAt;
        }
    }

    /// <summary>
    /// A value of 1 turns on eye-only gaze and anything else turns it off, which centres the eyes.
    /// </summary>
    private void OnLookAtCameraEyeOnly(int lookState)
    {
        var lookAtEyeOnly = (lookState == 1);

        this.LookAtEyeOnly = lookAtEyeOnly;
    }

    /// <summary>
    /// Asks GlobalPhysicManager to damp physics for the given time, with the fixed values 0.3 and
    /// 0.8.
    /// </summary>
    private void OnSetReduceD(float time)
    {
        MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(time, 0.3f, 0.8f);
    }

    /// <summary>
    /// Time of the last blink or expression transition. The blinker waits a random 4 to 8 from this
    /// moment, so transitions that reset it also push the next blink back.
    /// </summary>
    private float lastEyeBlinkTime;

    private const float minGapBlinkTime = 4.0f;
    private const float maxGapBlinkTime = 8.0f;

    /// <summary>
    /// Blinks only while the eyelid is calm or default. It waits for any running Apply, closes
    /// eyelid and eyeball, waits again, then restores the saved expressions. The inner wait loop
    /// rechecks the time because lastEyeBlinkTime can move forward while waiting.
    /// </summary>
    IEnumerator EyeBlinker()
    {
        this.lastEyeBlinkTime = Time.time;
        while (true)
        {
            float timeGap = UnityEngine.Random.Range(minGapBlinkTime, maxGapBlinkTime);
            while (Time.time < this.lastEyeBlinkTime + timeGap)
            {
                yield return new WaitForSeconds(this.lastEyeBlinkTime + timeGap - Time.time);
            }
            this.lastEyeBlinkTime = Time.time;

            if (CI.GetFacialExpression("eyelid") == "calm" || CI.GetFacialExpression("eyelid") == "default")
            {
                while (this.IsApplyOngoing())
                {
                    yield return 0;
                }

                var curEyelid = CI.GetFacialExpression("eyelid");
                var curEyeball = CI.GetFacialExpression("eyeball");

                SetFacialExpression("eyelid", "close");
                SetFacialExpression("eyeball", "close");

                Apply(permanentTexture: false);

                while (this.IsApplyOngoing())
                {
                    yield return 0;
                }

                // If something replaced the closed state during the wait, that new expression is
                // left as it is.
                if (CI.GetFacialExpression("eyelid") == "close" && CI.GetFacialExpression("eyeball") == "close")
                {
                    while (this.IsApplyOngoing())
                    {
                        yield return 0;
                    }

                    SetFacialExpression("eyelid", curEyelid);
                    SetFacialExpression("eyeball", curEyeball);

                    Apply(permanentTexture: false);

                    while (this.IsApplyOngoing())
                    {
                        yield return 0;
                    }
                }
            }
        }
    }

    private const float gapMouseOpenTime = 0.1f;

    /// <summary>
    /// On each pass, a random draw above 90 out of 100 first pauses for 0.25 to 1. When the lip is
    /// calm or default, lip and nose close, hold for gapMouseOpenTime after the apply finishes, and
    /// are restored unless the lip was changed in the meantime.
    /// </summary>
    IEnumerator DoTalkingMouse()
    {
        while (true)
        {
            if (UnityEngine.Random.Range(0f, 100f) > 90f)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 1.0f));
            }

            if (CI.GetFacialExpression("lip") == "calm" || CI.GetFacialExpression("lip") == "default")
            {
                while (this.IsApplyOngoing())
                {
                    yield return 0;
                }

                var curLip = CI.GetFacialExpression("lip");
                var curNose = CI.GetFacialExpression("nose");

                SetFacialExpression("lip", "close");
                SetFacialExpression("nose", "close");

                Apply(permanentTexture: false);

                while (this.IsApplyOngoing())
                {
                    yield return 0;
                }

                yield return new WaitForSeconds(gapMouseOpenTime);

                if (CI.GetFacialExpression("lip") == "close")
                {
                    while (this.IsApplyOngoing())
                    {
                        yield return 0;
                    }

                    SetFacialExpression("lip", curLip);
                    SetFacialExpression("nose", curNose);

                    Apply(permanentTexture: false);

                    while (this.IsApplyOngoing())
                    {
                        yield return 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the blinker when it is wanted and not running, and stops it when it is running and
    /// not wanted, so at most one exists.
    /// </summary>
    private void CheckEyeBlink()
    {
        if (this.EyeBlink && this.eyeBlinkerCoroutine == null)
        {
            this.eyeBlinkerCoroutine = StartCoroutine(EyeBlinker());
        }
        else if (!this.EyeBlink && this.eyeBlinkerCoroutine != null)
        {
            this.StopCoroutine(eyeBlinkerCoroutine);
            this.eyeBlinkerCoroutine = null;
        }
    }

    private void CheckTalkingMouse()
    {
        if (this.TalkingMouse && this.talkingMouseCoroutine == null)
        {
            this.talkingMouseCoroutine = StartCoroutine(DoTalkingMouse());
        }
        else if (!this.TalkingMouse && this.talkingMouseCoroutine != null)
        {
            this.StopCoroutine(talkingMouseCoroutine);
            this.talkingMouseCoroutine = null;
        }
    }

    /// <summary>
    /// Starts the blinker when EyeBlink is set, including the first time the component is enabled.
    /// </summary>
    void OnEnable()
    {
        this.CheckEyeBlink();
    }

    /// <summary>
    /// Clearing the handle lets the next OnEnable start a fresh blinker. SetApplyForceStop stops a
    /// running apply and does the cleanup its finally block would have done.
    /// </summary>
    void OnDisable()
    {
        this.SetApplyForceStop();
        this.eyeBlinkerCoroutine = null;
    }

    /// <summary>
    /// Hip position and yaw from the previous Update, which Update compares against. Start seeds
    /// them from the avatar root instead.
    /// </summary>
    Vector3 prevPos;
    float prevRotY;

    void Start()
    {
        this.prevPos = this.transform.position;
        this.prevRotY = this.transform.eulerAngles.y;
    }

    /// <summary>
    /// Estimates hip speed and yaw rate against the previous frame using a fixed 1/30 step rather
    /// than the real frame time. When either exceeds its threshold, physics is damped through
    /// GlobalPhysicManager. Lost render textures are checked afterwards even without hips.
    /// </summary>
    void Update()
    {
        if (GetHipTransform() != null)
        {
            float deltaTime = 1.0f / 30.0f;

            if (((GetHipTransform().position - this.prevPos).magnitude / deltaTime) > ResetVelThreshold)
            {
                if (MonoSingleton<GlobalPhysicManager>.instance)
                {
                    MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(1.5f, gapMouseOpenTime, 0.8f);
                }
            }

            // Takes the shorter way around the circle. From 350 to 10 degrees the difference is
            // min(340, 20) = 20, and 20 × 30 = 600 stays below the default 720.
            float rotY = GetHipTransform().eulerAngles.y % 360;
            float prevRotY = this.prevRotY % 360;
            float deltaRotS = 0.0f;

            if (rotY > prevRotY)
            {
                deltaRotS = Mathf.Min((rotY - prevRotY), (prevRotY + 360 - rotY));
            }
            else
            {
                deltaRotS = Mathf.Min((prevRotY - rotY), (rotY + 360 - prevRotY));
            }

            if ((deltaRotS / deltaTime) > ResetRotSThreshold)
            {
                if (MonoSingleton<GlobalPhysicManager>.instance)
                {
                    MonoSingleton<GlobalPhysicManager>.instance.ReduceDynamicRatio(1.5f, gapMouseOpenTime, 0.8f);
                }
            }

            this.prevPos = GetHipTransform().position;
            this.prevRotY = GetHipTransform().eulerAngles.y;
        }

        CheckRenderTextureInvalidate();
    }

    /// <summary>
    /// Each LateUpdate moves the head bone by -headAdjust/1000 along its local X, after animation,
    /// so a value of 5 moves it 0.005 toward negative X.
    /// </summary>
    public float headAdjust = 0.0f;

    private Transform _ht;
    private Transform _rArm;
    private Transform _lArm;
    private SkirtWidthInfoForArmLock _skirtWidthInfo;
    private bool _initForLock;

    /// <summary>
    /// Runs after animation, so the head offset and arm clamps act on the animated pose. Shaders
    /// are rebuilt before gaze is computed, and CheckGrabHand sets the arm-lock flags used further
    /// down the same frame.
    /// </summary>
    void LateUpdate()
    {
        if (headAdjust != 0f)
        {
            if (_ht == null)
            {
                _ht = transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 Head");
            }
            _ht.localPosition += new Vector3(-headAdjust / 1000f, 0f, 0f);
        }

        UpdateShaderIfDirty();

        this.UpdateEyeLookAt();

        this.CheckGrabHand();

        this.UpdateRenderingOrder();

        // The skirt width is read once per lock period from SkirtWidthInfoForArmLock on the lower
        // body, or else the upper body. The right upper arm's local Y is capped at 60 − width and
        // the left's raised to at least 300 + width, so a width of 10 gives 50 and 310 degrees.
        // With no skirt info no clamp is applied.
        if (rAramLock || lAramLock)
        {
            if (!_initForLock)
            {
                var sw = GetPartTransform(Part.LOWER_BODY).GetComponent<SkirtWidthInfoForArmLock>();
                if (sw == null)
                {
                    sw = GetPartTransform(Part.UPPER_BODY).GetComponent<SkirtWidthInfoForArmLock>();
                }
                _initForLock = true;
                _skirtWidthInfo = sw;
            }
            if (_skirtWidthInfo != null)
            {
                if (rAramLock)
                {
                    if (_rArm == null)
                    {
                        _rArm = transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 R Clavicle/Bip01 R UpperArm");
                    }
                    _rArm.localEulerAngles = new Vector3(_rArm.localEulerAngles.x, System.Math.Min(60 - _skirtWidthInfo.width, _rArm.localEulerAngles.y), _rArm.localEulerAngles.z);
                }
                if (lAramLock)
                {
                    if (_lArm == null)
                    {
                        _lArm = transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 L Clavicle/Bip01 L UpperArm");
                    }
                    _lArm.localEulerAngles = new Vector3(_lArm.localEulerAngles.x, System.Math.Max(300 + _skirtWidthInfo.width, _lArm.localEulerAngles.y), _lArm.localEulerAngles.z);
                }
            }
        }
        else
        {
            _skirtWidthInfo = null;
            _initForLock = false;
        }
    }

    /// <summary>
    /// Only base layer 0 drives the look-at. Body, head and eye weights are fixed at 0.4, 0.8 and
    /// 1.0, and the overall weight follows the IKLookAt ramp.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        if (layerIndex == 0)
        {
            if (lookAt == null)
            {
                return;
            }

            if (IKLookAt)
            {
                this._animator.SetLookAtWeight(IKLookAtWeight, 0.4f, 0.8f, 1.0f, IKLookAtClampWeight);
                this._animator.SetLookAtPosition(lookAt.position);
            }
        }
    }

    /// <summary>
    /// Only sets the flag; resetting the jiggle bones is left to whatever reads
    /// needResetJiggleBones.
    /// </summary>
    public void ResetJiggleBones(){
        needResetJiggleBones = true;
    }

    public bool needResetJiggleBones = true;
    /// <summary>
    /// When false, CheckNaked handles only the briefs and adds no default clothing or face parts.
    /// </summary>
    public bool preventNaked = true;
    /// <summary>
    /// With gender w, CheckNaked puts the briefs skin layer on; with it false or any other gender,
    /// the layer is removed.
    /// </summary>
    public bool dressBriefs = true;

    /// <summary>
    /// Whether LateUpdate clamps each upper arm by skirt width. CheckGrabHand recomputes both flags
    /// every frame.
    /// </summary>
    private bool lAramLock;
    private bool rAramLock;

    /// <summary>
    /// Sets the four hand and arm Animator layers from LimitHandAndArmInfo on the worn parts,
    /// starting from both arm locks cleared. The left side reads only HAND_NAIL_LEFT. The right
    /// hand prefers HAND_NAIL_RIGHT over sb when both have a positive hand weight. When both have a
    /// positive arm weight, the right arm takes the larger one, with ties going to sb.
    /// </summary>
    public void CheckGrabHand() {
        lAramLock = false;
        rAramLock = false;
        if (forceNoneGrabHand)
        {
            this.UnLimitHandOrArmPart(LimitHandAramPart.leftHand);
            this.UnLimitHandOrArmPart(LimitHandAramPart.leftArm);
            this.UnLimitHandOrArmPart(LimitHandAramPart.rightHand);
            this.UnLimitHandOrArmPart(LimitHandAramPart.rightArm);
            return;
        }

        var trLeft = GetPartTransform(Part.HAND_NAIL_LEFT);

        if (trLeft == null)
        {
            this.UnLimitHandOrArmPart(LimitHandAramPart.leftHand);
            this.UnLimitHandOrArmPart(LimitHandAramPart.leftArm);
        }
        else
        {
            var limitLeft = trLeft.GetComponent<LimitHandAndArmInfo>();

            if (limitLeft == null)
            {
                this.UnLimitHandOrArmPart(LimitHandAramPart.leftHand);
                this.UnLimitHandOrArmPart(LimitHandAramPart.leftArm);
            }
            else
            {
                // The left-arm lock then comes from armAgnleAdjustBySkirt, replacing the value
                // GrabHand set.
                this.GrabHand(LimitHandAramPart.leftHand, Part.HAND_NAIL_LEFT, limitLeft.handW);
                this.GrabHand(LimitHandAramPart.leftArm, Part.HAND_NAIL_LEFT, limitLeft.armW);
                lAramLock = limitLeft.armAgnleAdjustBySkirt;
            }

        }

        var trRight = GetPartTransform(Part.HAND_NAIL_RIGHT);

        var trRightOfAccesary = GetPartTransform("sb");

        LimitHandAndArmInfo limitRight = null;
        LimitHandAndArmInfo limitRightAccesary = null;

        bool existBodyAcc = trRight != null;
        bool existAcc = trRightOfAccesary != null;

        //hand
        bool useRightHand = existBodyAcc;
        bool useRightAcc = existAcc;

        //arm
        bool useRightArm = existBodyAcc;
        bool useRightAccArm = existAcc;

        if (existBodyAcc)
        {
            limitRight = trRight.GetComponent<LimitHandAndArmInfo>();

            useRightHand = (limitRight != null) && (limitRight.handW > 0);

            useRightArm = (limitRight != null) && (limitRight.armW > 0);


        }

        if (existAcc)
        {
            limitRightAccesary = trRightOfAccesary.GetComponent<LimitHandAndArmInfo>();

            useRightAcc = (limitRightAccesary != null) && (limitRightAccesary.handW > 0);

            useRightAccArm = (limitRightAccesary != null) && (limitRightAccesary.armW > 0);


        }

        if (useRightHand)
        {
            this.GrabHand(LimitHandAramPart.rightHand, Part.HAND_NAIL_RIGHT, limitRight.handW);
        }
        else if (useRightAcc)
        {
            this.GrabHand(LimitHandAramPart.rightHand, "sb", limitRightAccesary.handW);
        }
        else
        {
            this.UnLimitHandOrArmPart(LimitHandAramPart.rightHand);
        }

        //arm
        if (useRightArm && useRightAccArm)
        {
            if (limitRight.armW > limitRightAccesary.armW)
            {
                this.GrabHand(LimitHandAramPart.rightArm, Part.HAND_NAIL_RIGHT, limitRight.armW);
            }
            else
            {
                this.GrabHand(LimitHandAramPart.rightArm, "sb", limitRightAccesary.armW);
            }

            // With both parts limiting the arm, either part asking for skirt adjustment turns the
            // right clamp on.
            rAramLock = limitRight.armAgnleAdjustBySkirt || limitRightAccesary.armAgnleAdjustBySkirt;
        }
        else if (useRightArm)
        {
            this.GrabHand(LimitHandAramPart.rightArm, Part.HAND_NAIL_RIGHT, limitRight.armW);
            rAramLock = limitRight.armAgnleAdjustBySkirt;
        }
        else if (useRightAccArm)
        {
            this.GrabHand(LimitHandAramPart.rightArm, "sb", limitRightAccesary.armW);
            rAramLock = limitRightAccesary.armAgnleAdjustBySkirt;
        }
        else
        {
            this.UnLimitHandOrArmPart(LimitHandAramPart.rightArm);
        }
    }

    /// <summary>
    /// The values double as Animator layer indices 1 to 4, in the order listed below. GrabHand and
    /// UnLimitHandOrArmPart cast them straight to layer numbers.
    /// </summary>
    enum LimitHandAramPart
    {
        leftHand = 1,
        rightHand = 2,
        leftArm = 3,
        rightArm = 4
    }

    //レイヤー順
    //HandL
    //HandR
    //AramL
    //AramR

    private Dictionary<LimitHandAramPart, string> handToAssetName = new Dictionary<LimitHandAramPart, string>();
    /// <summary>
    /// Clip holders from each part's fbx, cached per layer together with the asset name in
    /// handToAssetName. They are reloaded only when the worn asset for that layer changes.
    /// </summary>
    private Dictionary<LimitHandAramPart, AnimationClipHolder> handToAnimationClipHolder = new Dictionary<LimitHandAramPart, AnimationClipHolder>();

    /// <summary>
    /// A weight of 0 only mutes the layer. Otherwise it loads the part's clip holder if the asset
    /// changed, swaps its first clip into the override controller slot named for this layer, sets
    /// the weight and restarts the layer's current state at time 0 on every call. Without an
    /// AnimatorOverrideController nothing changes.
    /// </summary>
    private void GrabHand(LimitHandAramPart limitPart, string partName, float weight)
    {
        if (weight == 0)
        {
            _animator.SetLayerWeight((int)limitPart, 0);
            return;
        }

        var assetName = CI.GetPart(PartType.Body, partName);

        if (StringExtentions.IsNullOrEmpty(assetName))
        {
            return;
        }

        string clipName = string.Empty;
        switch (limitPart)
        {
            case LimitHandAramPart.leftHand:
                clipName = "lgrab";
                break;
            case LimitHandAramPart.leftArm:
                clipName = "llimitarm";
                break;
            case LimitHandAramPart.rightHand:
                clipName = "rgrab";
                break;
            case LimitHandAramPart.rightArm:
                clipName = "rlimitarm";
                break;
            default:
                return;
        }

        if (!handToAssetName.ContainsKey(limitPart) || handToAssetName[limitPart] != assetName)
        {

            GameObject obj = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, assetName + ".fbx");

            if(obj == null)
            {
                return;
            }

            handToAssetName[limitPart] = assetName;
            handToAnimationClipHolder[limitPart] = obj.GetComponent<AnimationClipHolder>();
        }

        Animator anim = this._animator;
        if (anim == null)
        {
            return;
        }

        AnimatorOverrideController aoc = anim.runtimeAnimatorController as AnimatorOverrideController;
        if (aoc == null)
        {
            return;
        }


        // A missing holder, or one without clips, clears the cache for this layer, so the load is
        // tried again on the next call.
        if (!handToAnimationClipHolder.ContainsKey(limitPart) ||
            handToAnimationClipHolder[limitPart] == null ||
            handToAnimationClipHolder[limitPart].animationClips.IsNullOrEmpty()
        )
        {
            this.handToAssetName.Remove(limitPart);
            this.handToAnimationClipHolder.Remove(limitPart);
            return;
        }

        if (aoc[clipName] != handToAnimationClipHolder[limitPart].animationClips[0])
        {
            aoc[clipName] = handToAnimationClipHolder[limitPart].animationClips[0];
        }

        _animator.SetLayerWeight((int)limitPart, weight);
        _animator.PlayInFixedTime(this._animator.GetCurrentAnimatorStateInfo((int)limitPart).fullPathHash, (int)limitPart, 0);

        if (limitPart == LimitHandAramPart.leftArm && weight > 0)
        {
            lAramLock = true;
        }
        if (limitPart == LimitHandAramPart.rightArm && weight > 0)
        {
            rAramLock = true;
        }

    }


    /// <summary>
    /// Mutes the layer and, for arm layers, clears that side's clamp.
    /// </summary>
    private void UnLimitHandOrArmPart(LimitHandAramPart limitPart)
    {
        _animator.SetLayerWeight((int)limitPart, 0);
        if (limitPart == LimitHandAramPart.leftArm)
        {
            lAramLock = false;
        }
        if (limitPart == LimitHandAramPart.rightArm)
        {
            rAramLock = false;
        }
    }

    /// <summary>
    /// Regaining focus marks every texture dirty and reapplies, which recomposes all of them.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            RemakeAllTextures();
        }
    }

    /// <summary>
    /// Keeps only required body and face parts and removes every skin part. Each RemovePart also
    /// runs CheckNaked, which can put default parts back.
    /// </summary>
    public void RemoveNoneEssentialParts()
    {
        List<string> partList;

        partList = this.CI.GetPartList(PartType.Body);

        foreach (var part in partList)
        {
            if (!Part.requiredBodyParts.Contains(part))
            {
                this.RemovePart(PartType.Body, part);
            }
        }

        partList = this.CI.GetPartList(PartType.Face);

        foreach (var part in partList)
        {
            if (!Part.requiredFaceParts.Contains(part))
            {
                this.RemovePart(PartType.Face, part);
            }
        }


        partList = this.CI.GetPartList(PartType.Skin);
        foreach (var part in partList)
        {
            this.RemovePart(PartType.Skin, part);
        }

    }

    /// <summary>
    /// First puts on or removes the briefs skin layer, then, when preventNaked is set and a costume
    /// definition exists, fills empty clothing slots with defaults. For w, empty upper and lower
    /// bodies both get the combined default placed in the upper slot, a single empty side gets its
    /// own default, and other slots are filled when empty. Finally the face part and five face
    /// elements fall back to the gender name followed by _fdef, for example w_fdef.
    /// </summary>
    public void CheckNaked()
    {
        if(dressBriefs && gender == Gender.w)
        {
            this.CI.SetPart(PartType.Skin, Part.BRIEFS, "w_def_lb=trt", false);
        }
        else
        {
            this.CI.RemovePart(PartType.Skin, Part.BRIEFS);
        }

        if (!preventNaked || Def.costumeDefinition == null)
        {
            return;
        }

        if (this.gender == Gender.w)
        {
            bool uBodyIsNull = this.CI.GetPartIgnoringDefault(PartType.Body, Part.UPPER_BODY).IsNullOrEmpty();
            bool lBodyIsNull = this.CI.GetPartIgnoringDefault(PartType.Body, Part.LOWER_BODY).IsNullOrEmpty();

            if (uBodyIsNull && lBodyIsNull)
            {
                this.CI.SetPart(PartType.Body, Part.UPPER_BODY, Def.costumeDefinition.defaultCostume[this.gender][Part.UPPER_BODY_AND_LOWER_BODY]);
            }
            else if (uBodyIsNull)
            {
                this.CI.SetPart(PartType.Body, Part.UPPER_BODY, Def.costumeDefinition.defaultCostume[this.gender][Part.UPPER_BODY]);
            }
            else if (lBodyIsNull)
            {
                this.CI.SetPart(PartType.Body, Part.LOWER_BODY, Def.costumeDefinition.defaultCostume[this.gender][Part.LOWER_BODY]);
            }

            foreach (var kvp in Def.costumeDefinition.defaultCostume[this.gender])
            {
                if(kvp.Key == Part.UPPER_BODY || kvp.Key == Part.LOWER_BODY || kvp.Key == Part.UPPER_BODY_AND_LOWER_BODY)
                {
                    continue;
                }
                if (this.CI.GetPartIgnoringDefault(PartType.Body, kvp.Key).IsNullOrEmpty())
                {
                    this.CI.SetPart(PartType.Body, kvp.Key, kvp.Value);
                }
            }

        }
        else
        {
            foreach (var kvp in Def.costumeDefinition.defaultCostume[this.gender])
            {
                if (this.CI.GetPartIgnoringDefault(PartType.Body, kvp.Key).IsNullOrEmpty())
                {
                    this.CI.SetPart(PartType.Body, kvp.Key, kvp.Value);
                }
            }
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Body, Part.FACE).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Body, Part.FACE, this.gender.ToString() + "_fdef");
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Face, Part.EYELID).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Face, Part.EYELID, this.gender.ToString() + "_fdef");
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Face, Part.EYEBALL).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Face, Part.EYEBALL, this.gender.ToString() + "_fdef");
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Face, Part.EYEBROW).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Face, Part.EYEBROW, this.gender.ToString() + "_fdef");
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Face, Part.NOSE).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Face, Part.NOSE, this.gender.ToString() + "_fdef");
        }

        if (this.CI.GetPartIgnoringDefault(PartType.Face, Part.LIP).IsNullOrEmpty())
        {
            this.CI.SetPart(PartType.Face, Part.LIP, this.gender.ToString() + "_fdef");
        }

    }

    /// <summary>
    /// Marks every texture dirty in the live compose info and starts an Apply, so all materials are
    /// recomposed.
    /// </summary>
    private void RemakeAllTextures()
    {
        this.CI.MakeAllTexturesDirty();
        this.Apply(permanentTexture: false);
    }
    #endregion


    /// <summary>
    /// Material instances whose main texture is checked each frame for a lost render texture.
    /// CacheMaterials refreshes the list at the end of every apply.
    /// </summary>
    private List<Material> cachedMaterial = new List<Material>();

    private void CacheMaterials()
    {
        cachedMaterial.Clear();
        var smrs = this.GetComponentsInChildren<SkinnedMeshRenderer>();

        for (int j = 0; j < smrs.Length; j++)
        {
            var mats = smrs[j].materials;
            for (int i = 0; i < mats.Length; i++)
            {
                cachedMaterial.Add(mats[i]);
            }
        }
    }

    /// <summary>
    /// A RenderTexture whose IsCreated is false has lost its contents. Each such reference is
    /// cleared, and a single full remake then covers all of them.
    /// </summary>
    private void CheckRenderTextureInvalidate()
    {
        bool hasInvalidate = false;
        for (int i = 0; i < cachedMaterial.Count; i++)
        {
            var rt = cachedMaterial[i].mainTexture as RenderTexture;

            if (rt != null && !rt.IsCreated())
            {
                cachedMaterial[i].mainTexture = null;
                hasInvalidate = true;
            }
        }
        if (hasInvalidate)
            RemakeAllTextures();

    }

    /// <summary>
    /// Snapshot of a part mesh's vertices and normals. Bounds.Expand grows the size by 0.001, or
    /// 0.0005 on each side, so vertices lying on the boundary still test as inside.
    /// </summary>
    public class Vsns
    {
        public Transform tr;
        public Bounds bounds;
        public Vector3[] verts;
        public Vector3[] normals;

        public Vsns(Transform tr, Bounds bounds, Vector3[] verts, Vector3[] normals)
        {
            this.tr = tr;
            this.bounds = bounds;
            this.bounds.Expand(0.001f);
            this.verts = verts;
            this.normals = normals;
        }
    }

    /// <summary>
    /// Reads the shared mesh in its own space, not the skinned pose. Returns null when the part or
    /// its renderer is missing.
    /// </summary>
    private Vsns GetVertInfo(String partName)
    {
        var tr = this.GetPartTransform(partName);
        if (tr == null)
        {
            return null;
        }
        var smr = tr.GetComponent<SkinnedMeshRenderer>();
        if(smr == null)
        {
            return null;
        }


        return new Vsns(tr, smr.sharedMesh.bounds, smr.sharedMesh.vertices, smr.sharedMesh.normals);
    }

    /// <summary>
    /// epsilon (0.0005) decides which vertex pairs count as the same seam point and when their
    /// normals differ. samePosLimit (0.00001) is the gap beyond which such a pair counts as out of
    /// position.
    /// </summary>
    private const float epsilon = 0.0005f;
    private const float samePosLimit = 1e-05f;

    /// <summary>
    /// Compares every vertex of part1 that lies inside part2's padded bounds with every vertex of
    /// part2. Pairs closer than epsilon are seam pairs. They count as position errors when more
    /// than samePosLimit apart, and as normal errors when their normals differ by more than
    /// epsilon; a pair 0.0002 apart is a position error. A missing part returns the default result,
    /// and the cost grows with the product of the two vertex counts.
    /// </summary>
    public GetSeamErrorVertCountResult GetSeamErrorVertCount(String part1, String part2)
    {
        Vsns v1 = GetVertInfo(part1);

        if (v1 == null)
        {
            return default(GetSeamErrorVertCountResult);
        }

        Vsns v2 = GetVertInfo(part2);

        if (v2 == null)
        {
            return default(GetSeamErrorVertCountResult);
        }

        int diffPosVertCount = 0;
        int diffNormalVertCount = 0;

        for (int i = 0; i < v1.normals.Length; i++)
        {
            Vector3 p1 = v1.verts[i];

            if (!v2.bounds.Contains(p1))
            {
                continue;
            }

            for (int j = 0; j < v2.normals.Length; j++)
            {
                Vector3 p2 = v2.verts[j];
                float checkWhitskirtVertDist = Vector3.Distance(p1, p2);

                if (Vector3.Distance(p1, p2) < epsilon)
                {
                    Vector3 n1 = v1.normals[i];
                    Vector3 n2 = v2.normals[j];

                    if (checkWhitskirtVertDist > samePosLimit)
                    {
                        diffPosVertCount++;
                    }
                    if (Vector3.Distance(n1, n2) > epsilon)
                    {
                        diffNormalVertCount++;
                    }
                }
            }
        }
        return new GetSeamErrorVertCountResult(diffPosVertCount, diffNormalVertCount);
    }

    /// <summary>
    /// True from the moment Apply starts its coroutine until ApplyAsync's finally block or
    /// SetApplyForceStop clears the handle.
    /// </summary>
    public bool IsApplyOngoing()
    {
        return (applyCoroutine != null);
    }

    /// <summary>
    /// Repeats the cleanup that ApplyAsync runs in its finally block: prune jiggle chains, destroy
    /// leftover prefab instances and refresh the grab layers.
    /// </summary>
    public void SetApplyForceStop()
    {
        if (applyCoroutine != null)
        {
            this.StopCoroutine(this.applyCoroutine);
            this.RemoveUnnecessaryJiggleBones();
            this.ClearUnusedPrefabInstanceParts();
            this.CheckGrabHand();
            applyCoroutine = null;
        }
    }

    /// <summary>
    /// One request object reused by every Apply. Each call resets it, so a handle returned by an
    /// earlier call reports the newest apply's state.
    /// </summary>
    private AsyncRequest<bool> asyncRequest = new AsyncRequest<bool>();

    private Coroutine applyCoroutine = null;
    /// <summary>
    /// Returns at once with the request unfinished when the component is not active and enabled.
    /// Otherwise it fills required parts, clones the compose info so later edits do not leak into
    /// this run, stops any running apply with partial cleanup, and starts ApplyAsync. The request
    /// completes when that coroutine's finally block runs.
    /// </summary>
    public AsyncRequest<bool> Apply(bool permanentTexture = false)
    {
        asyncRequest.Set(false, false);

        if (!isActiveAndEnabled)
        {
            return asyncRequest;
        }

        EnsureRequiredPart();
        AvatarComposeInfo ci = this.composeInfo.Clone();

        if (applyCoroutine != null)
        {
            this.StopCoroutine(this.applyCoroutine);
            this.RemoveUnnecessaryJiggleBones();
            this.CheckGrabHand();
            applyCoroutine = null;
        }

        applyCoroutine = StartCoroutine(ApplyAsync(ci, asyncRequest, permanentTexture));

        return asyncRequest;
    }

    /// <summary>
    /// The handler is held by the shared request object, so it stays attached across later Apply
    /// calls until UnsetApplyCompleteHandler clears it.
    /// </summary>
    public void SetApplyCompleteHandler(System.Action handler)
    {
        this.asyncRequest.OnCompleteHandler = handler;
    }

    public void UnsetApplyCompleteHandler()
    {
        this.asyncRequest.OnCompleteHandler = null;
    }

    /// <summary>
    /// Runs in order: clear per-apply state, load bundles for dirty parts, instantiate their
    /// prefabs, build on-skin layers, compose textures, swap meshes, cut meshes, adjust colliders,
    /// update materials, clear dirty flags. The finally block refreshes the material cache, prunes
    /// jiggle chains when body parts changed, destroys leftover prefab instances, updates grab
    /// layers, completes the request and starts the collision-settling coroutine.
    /// </summary>
    private IEnumerator ApplyAsync(AvatarComposeInfo ci, AsyncRequest<bool> asyncRequest, bool permanentTexture)
    {
        // Normal is Unity's middle background loading priority, so asset loads share frame time
        // with gameplay.
        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        bool hasBodyPartChanged = false;

        try
        {
            var assetNameToAssetBundleRequest = new ABManager.ABOperationPool<string, ABManager.ABLoadAssetBundleOperation>();

            ClearUnusedPrefabInstanceParts();
            partNameToTransformMap.Clear();
            bodyPartDirtyByOnskin.Clear();
            matToTextureMap.Clear();

            yield return PrepareAssetBundle(ci, assetNameToAssetBundleRequest);

            yield return PreparePrefabInstances(ci);

            PrepareOnskinInfoAndMakeSureLiaMetaCached(ci);
            yield return PrepareTexture(ci, permanentTexture);

            hasBodyPartChanged = this.ApplyBodyPartChanges(ci);

            ApplyMeshCutting(ci);

            ApplyCollisionAdjusts(ci);

            ApplyTextureChanges(ci);

            // Clears the flags on the live compose info, not on the clone this run used.
            composeInfo.ResetDirty();
        }
        finally
        {
            this.CacheMaterials();

            if (hasBodyPartChanged)
            {
                this.RemoveUnnecessaryJiggleBones();
            }

            this.ClearUnusedPrefabInstanceParts();


            CheckGrabHand();

            applyCoroutine = null;
            asyncRequest.Set(true);
            StartCoroutine(this.InitialCollisionProcess());
        }
    }

    /// <summary>
    /// Lets springManager move collisions quickly for half a second after each apply, then returns
    /// it to normal movement.
    /// </summary>
    private IEnumerator InitialCollisionProcess()
    {
        this.springManager.forceQuickCollisionMove = true;
        yield return new WaitForSeconds(0.5f);
        this.springManager.forceQuickCollisionMove = false;
    }

    /// <summary>
    /// Starts a bundle load for each bundle the dirty parts need and waits until all of them are
    /// done.
    /// </summary>
    private IEnumerator PrepareAssetBundle(AvatarComposeInfo ci, ABManager.ABOperationPool<string, ABManager.ABLoadAssetBundleOperation> assetNameToAssetBundleRequest)
    {
        var bundles = ci.DirtyPartAssetBundleNames();
        for (int i = 0; i < bundles.Count; i++)
        {
            assetNameToAssetBundleRequest.Add(bundles[i], ABManager.LoadAssetBundleAsync(bundles[i]));
        }

        while (!assetNameToAssetBundleRequest.isDone)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Loads each distinct asset of the dirty body parts once, instantiates it inactive and
    /// detaches its emitter holders for later attachment. Each dirty part is then mapped to its
    /// transform inside the instance, and SkinnedObject gets the prefab's own transform and mesh
    /// for mesh cutting, with sc given a SkinnedObject if it has none. A part whose prefab mesh
    /// cannot be found is left out of the map, and ApplyPartModel then skips it.
    /// </summary>
    private IEnumerator PreparePrefabInstances(AvatarComposeInfo ci)
    {
        var assetNameToAssetRequest = new ABManager.ABOperationPool<string, ABManager.ABLoadAssetOperation>();

        foreach (var kvp in ci.GetPartDirty(PartType.Body))
        {
            string partName = kvp.Key;
            string assetName = ci.GetPart(PartType.Body, partName);

            if (assetName == null)
            {
                continue;
            }

            if (assetNameToAssetRequest.ContainsKey(assetName))
            {
                continue;
            }

            assetNameToAssetRequest.Add(assetName, ABManager.LoadAssetAsync(assetName + ".fbx", typeof(GameObject)));

        }

        while (!assetNameToAssetRequest.isDone)
        {
            yield return 0;
        }

        foreach (var kvp in assetNameToAssetRequest.GetDic())
        {
            string assetName = kvp.Key;
            GameObject prefab = kvp.Value.asset as GameObject;

            if (prefab == null)
            {
                // A load that is not a GameObject stores null, so ApplyPartModel and the mapping
                // loop below skip that asset.
                assetNameToPrefabInstanceMap[assetName] = null;
                continue;
            }

            GameObject prefabInstance = UnityEngine.Object.Instantiate(prefab) as GameObject;
            assetNameToPrefabInstanceMap[assetName] = prefabInstance;

            prefabInstance.SetActive(false);

            foreach (ParticleEmitter pe in prefabInstance.GetComponentsInChildren<ParticleEmitter>(true))
            {
                var peParent = pe.transform.parent;
                assetNameToParticleEmittersMap.Add(
                    assetName, new ParticleEmitterAndParentName() { parentName = peParent.parent.name, obj = peParent.gameObject }
                );
                Util.SetParentPreservingLocalTransform(peParent, null);
                peParent.gameObject.SetActive(false);
            }
        }

        List<String> Keys = new List<string>(ci.GetPartDirty(PartType.Body).Keys);

        foreach (string partName in Keys)
        {
            string assetName = ci.GetPart(PartType.Body, partName);

            if (assetName == null)
            {
                continue;
            }

            GameObject prefabInstance = assetNameToPrefabInstanceMap[assetName];
            Transform partTransform;
            SkinnedObject updateForSpringBulgeScript;

            if (prefabInstance == null)
            {
                continue;
            }

            partTransform = GetPartTransformFromPrefab(prefabInstance, partName);

            if (partTransform == null)
            {
                continue;
            }

            updateForSpringBulgeScript = partTransform.GetComponent<SkinnedObject>();

            if (updateForSpringBulgeScript != null)
            {
                // The loaded prefab asset is used rather than the instance, so cutting always
                // starts from the prefab's own mesh.
                GameObject prefab = assetNameToAssetRequest[assetName].asset as GameObject;

                Transform partOriginalTransform = GetPartTransformFromPrefab(prefab, partName);

                if (partOriginalTransform == null || partOriginalTransform.GetComponent<SkinnedMeshRenderer>() == null)
                {
                    continue;
                }

                updateForSpringBulgeScript.originalTransform = partOriginalTransform;
                updateForSpringBulgeScript.originalMesh = partOriginalTransform.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            }
            else if (partName == "sc")
            {
                GameObject prefab = assetNameToAssetRequest[assetName].asset as GameObject;

                Transform partOriginalTransform = GetPartTransformFromPrefab(prefab, partName);

                if (partOriginalTransform == null || partOriginalTransform.GetComponent<SkinnedMeshRenderer>() == null)
                {
                    continue;
                }

                updateForSpringBulgeScript = partTransform.gameObject.AddComponent<SkinnedObject>();

                updateForSpringBulgeScript.originalTransform = partOriginalTransform;
                updateForSpringBulgeScript.originalMesh = partOriginalTransform.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            }

            partNameToTransformMap[partName] = partTransform;
        }
    }

    /// <summary>
    /// Runs only when ft, the lower body or sc changed. Between ft and the lower body, at most one
    /// is cut by the other's planes. sc is cut by the planes of both whenever either has any. Parts
    /// that are no longer chosen for cutting get their uncut mesh back.
    /// </summary>
    private void ApplyMeshCutting(AvatarComposeInfo ci)
    {
        if (!ci.GetPartDirty(PartType.Body).ContainsKey("ft") &&
            !ci.GetPartDirty(PartType.Body).ContainsKey(Part.LOWER_BODY) &&
            !ci.GetPartDirty(PartType.Body).ContainsKey("sc"))
        {
            return;
        }

        Transform trUB = GetPartTransform("ft");
        Transform trUS = GetPartTransform("sc");

        if (trUB == null && trUS == null)
        {
            return;
        }

        Transform trLB = GetPartTransform(Part.LOWER_BODY);

        if (trLB == null)
        {
            return;
        }

        SkinnedMeshRenderer lbSmr = trLB.GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer ubSmr = (trUB != null) ? trUB.GetComponent<SkinnedMeshRenderer>() : null;
        SkinnedMeshRenderer usSmr = (trUS != null) ? trUS.GetComponent<SkinnedMeshRenderer>() : null;

        var onpUB = (trUB != null) ? trUB.GetComponent<SkinnedObject>() : null;
        var onpUS = (trUS != null) ? trUS.GetComponent<SkinnedObject>() : null;
        var onpLB = trLB.GetComponent<SkinnedObject>();

        SkinnedObject cutObj = null;
        SkinnedMeshRenderer cutSmr = null;
        CuttingPlanes cp = null;

        if (onpUB != null && onpLB != null)
        {
            CuttingPlanes ubCP = (ubSmr != null) ? ubSmr.GetComponent<CuttingPlanes>() : null;

            CuttingPlanes lbCP = lbSmr.GetComponent<CuttingPlanes>();

            // When ft's first plane point lies below the lower body's first plane point, no cut
            // between the two is made.
            bool ubBelowLb = ubCP != null && lbCP != null && ubCP.points[0].y < lbCP.points[0].y;

            if (!ubBelowLb)
            {
                // Finds the first lower-body sample whose z exceeds ft's first sample, then
                // linearly interpolates the lower body's x and y at ft's z between that sample and
                // the one before it, or zero. Example: previous (4,4,0), next (6,6,10) and ft z 5
                // give dTotal 5, dNow 10, ratio 0.5 and val (5,5,5).
                int xMatch = 0;
                Vector3 xChk = Vector3.zero;
                if (ubCP != null)
                {
                    xChk = onpUB.leftDiaInfos[0];
                    for (int i = 0; i < onpLB.leftDiaInfos.Count; i++)
                    {
                        if (xChk.z < onpLB.leftDiaInfos[i].z)
                        {
                            xMatch = i;
                            break;
                        }
                    }
                }

                Vector3 next = xMatch < onpLB.leftDiaInfos.Count ? onpLB.leftDiaInfos[xMatch] : new Vector3(onpLB.leftDiaInfos[onpLB.leftDiaInfos.Count - 1].x, onpLB.leftDiaInfos[onpLB.leftDiaInfos.Count - 1].y, xChk.z + 1);

                Vector3 now = xMatch > 0 ? onpLB.leftDiaInfos[xMatch - 1] : Vector3.zero;

                float dTotal = next.z - xChk.z;
                float dNow = next.z - now.z;

                //xChkの割合
                float ratio = 1 - dTotal / dNow;

                //nowの割合
                float uvx = 1 - ratio;

                Vector3 val = new Vector3();
                val.z = xChk.z;
                val.x = next.x * ratio + now.x * uvx;
                val.y = next.y * ratio + now.y * uvx;

                // When both ft's x and y are below the interpolated lower-body values, ft is cut
                // by the lower body's planes. Otherwise the lower body is cut by ft's planes, if
                // ft has any.
                if (onpUB.leftDiaInfos[0].x < val.x && onpUB.leftDiaInfos[0].y < val.y)
                {
                    cutObj = onpUB;
                    cutSmr = ubSmr;
                    cp = lbCP;
                }
                else if (ubCP != null)
                {
                    cutObj = onpLB;
                    cutSmr = lbSmr;
                    cp = ubCP;
                }
            }
        }


        if (cutObj != null)
        {
            Mesh mesh = cutObj.originalMesh;

            // Planes are applied one after another starting from the uncut mesh, each cut's output
            // feeding the next.
            for (int i = 0; i < cp.normals.Count; ++i)
            {
                this.cuttingPlane.Reset(cp.normals[i], cp.points[i]);
                mesh = this.cutter.Cut(mesh, cutObj.originalTransform, this.cuttingPlane, MeshCutter.defaultCrossSection);
            }

            if (mesh != null)
            {
                cutSmr.sharedMesh = mesh;
            }

            cutObj.isCut = true;
        }

        bool subDone = false;

        if (onpUS != null)
        {
            CuttingPlanes cpUB = (ubSmr != null) ? ubSmr.GetComponent<CuttingPlanes>() : null;
            CuttingPlanes cpLB = (lbSmr != null) ? lbSmr.GetComponent<CuttingPlanes>() : null;

            if (cpUB != null || cpLB != null)
            {
                Mesh mesh = onpUS.originalMesh;

                if (cpUB != null)
                {
                    for (int i = 0; i < cpUB.normals.Count; ++i)
                    {
                        this.cuttingPlane.Reset(cpUB.normals[i], cpUB.points[i]);
                        mesh = this.cutter.Cut(mesh, onpUS.originalTransform, this.cuttingPlane, MeshCutter.defaultCrossSection);
                    }
                }

                if (cpLB != null)
                {
                    for (int i = 0; i < cpLB.normals.Count; ++i)
                    {
                        this.cuttingPlane.Reset(cpLB.normals[i], cpLB.points[i]);
                        mesh = this.cutter.Cut(mesh, onpUS.originalTransform, this.cuttingPlane, MeshCutter.defaultCrossSection);
                    }
                } 

                // An sc mesh cut down to no vertices is hidden by clearing its shared mesh.
                if (mesh != null)
                {
                    if (mesh.vertexCount > 0)
                    {
                        usSmr.sharedMesh = mesh;
                    }
                    else
                    {
                        usSmr.sharedMesh = null;
                    }
                }

                onpUS.isCut = true;

                subDone = true;
            }
        }

        // A part that was cut by an earlier apply but not now has its uncut mesh restored and its
        // flag cleared.
        if (onpLB != null && onpLB != cutObj && onpLB.isCut)
        {
            lbSmr.sharedMesh = onpLB.originalMesh;
            onpLB.isCut = false;
        }

        if (onpUB != null && onpUB != cutObj && onpUB.isCut)
        {
            ubSmr.sharedMesh = onpUB.originalMesh;
            onpUB.isCut = false;
        }

        if (onpUS != null && !subDone && onpUS.isCut)
        {
            usSmr.sharedMesh = onpUS.originalMesh;
            onpUS.isCut = false;
        }

    }

    /// <summary>
    /// Hands the dirty body parts to springManager so it can adjust colliders for them.
    /// </summary>
    private void ApplyCollisionAdjusts(AvatarComposeInfo ci)
    {
        if (!ci.GetPartDirty(PartType.Body).IsNullOrEmpty())
        {
            this.springManager.ColliderAdjusts(ci.GetPartDirty(PartType.Body));
        }
    }

    #region cutSeries

    /// <summary>
    /// One plane and one cutter shared by every cut; the plane is reset to each normal and point in
    /// turn before each cut.
    /// </summary>
    private MeshCutterPlane cuttingPlane = new MeshCutterPlane(Vector3.zero, Vector3.zero, Vector3.zero);
    MeshCutter cutter = new MeshCutter();

    #endregion
}
