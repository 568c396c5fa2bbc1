/*
 * Animates the main-texture offset and tiling of one material from per-channel Bezier curves keyed
 * by frame. Start picks the material and seeds each channel's current value, either a constant or
 * the material's present value. StartAnim advances a channel along its curve by the frame's
 * elapsed time. Update writes the stored values to the material and then advances every animated
 * channel again. Frames map to time at 30 per second, and playback loops within animRange.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class UVAnimation : MonoBehaviour
{
    /// <summary>
    /// Holds per-channel curve data plus a playback cursor: animFrame is the last frame reached,
    /// curCurveIdx the segment, localF the parameter within it, and cur the value to apply.
    /// </summary>
    public class UVAnimInfo
    {
        /// <summary>
        /// Holds one more entry than there are segments, since playback wraps once curCurveIdx
        /// reaches t.Count - 1.
        /// </summary>
        public List<float> t = new List<float>();
        public bool isExistAnim = false;
        public List<float> vle = new List<float>();//由不同的曲线分使用
        public List<float> it = new List<float>();
        public List<float> ot = new List<float>();
        public List<float> itl = new List<float>();
        public List<float> otl = new List<float>();

        public float animFrame = 0;
        public float localF = 0;//曲线上的点
        public int curCurveIdx = 0;
        public float cur = 0;
    }
    public string materialName;
    Material targetMaterial;
    public Dictionary<MaxCutsomAnimType, UVAnimInfo> animInfoMap = new Dictionary<MaxCutsomAnimType, UVAnimInfo>();
    /// <summary>
    /// Index 0 is read as the start frame and index 1 as the end frame; both must exist before any
    /// multi-value channel plays.
    /// </summary>
    public List<int> animRange = new List<int>();
    public float animSpeed = 1f;
    // Use this for initialization
    void Start()
    {
        Material[] mats = GetComponent<MeshRenderer>().materials;
        for (int i = 0; i < mats.Length; i++)
        {
            // The first material whose name contains materialName wins; the renderer's materials
            // array gives per-object instances.
            if (mats[i].name.Contains(materialName))
            {
                targetMaterial = mats[i];
                break;
            }
        }
        foreach (var item in animInfoMap)
        {
            UVAnimInfo uvAnimInfo = item.Value;
            // A single value is a constant; a channel with no values keeps the material's current
            // value and never animates.
            if (uvAnimInfo.vle.Count == 1)
                uvAnimInfo.cur = uvAnimInfo.vle[0];
            else
            {
                uvAnimInfo.animFrame = animRange[0];
                uvAnimInfo.localF = 0;
                uvAnimInfo.curCurveIdx = 0;
                switch (item.Key)
                {
                    case MaxCutsomAnimType.u_offset:
                        uvAnimInfo.cur = targetMaterial.GetTextureOffset("_MainTex").x;
                        break;
                    case MaxCutsomAnimType.v_offset:
                        uvAnimInfo.cur = targetMaterial.GetTextureOffset("_MainTex").y;
                        break;
                    case MaxCutsomAnimType.u_tiling:
                        uvAnimInfo.cur = targetMaterial.GetTextureScale("_MainTex").x;
                        break;
                    case MaxCutsomAnimType.v_tiling:
                        uvAnimInfo.cur = targetMaterial.GetTextureScale("_MainTex").y;
                        break;
                }

                if (uvAnimInfo.vle.Count > 1)
                    StartAnim(item.Key);
            }
        }
        // animSpeed is read from a parent controller only after the first StartAnim calls, so
        // those first steps use the inspector value.
        BackgroundAnimationController handle = NGUITools.FindInParents<BackgroundAnimationController>(transform);
        if (handle != null)
            animSpeed = handle.animSpeed;
    }

    void StartAnim(MaxCutsomAnimType uvType)
    {
        UVAnimInfo uvAnimInfo = animInfoMap[uvType];
        Vector2 A, B, C, D;
        GetBezierCps(uvAnimInfo, out A, out B, out C, out D);
        Vector2 v2 = Vector2.zero;
        // Steps localF by 0.001 until the curve's x has moved at least deltaTime * animSpeed * 30
        // frames past animFrame. Example: a deltaTime of 1/60 with animSpeed 1 needs half a frame
        // of progress.
        while ((v2.x - uvAnimInfo.animFrame) / 30f < Time.deltaTime * animSpeed)
        {
            uvAnimInfo.localF += 0.001f;
            if (uvAnimInfo.localF > 1)
            {
                uvAnimInfo.localF = 0;
                uvAnimInfo.curCurveIdx++;

                // Finishing the last segment takes the end point's value and rewinds to
                // animRange[0] for the next frame.
                if (uvAnimInfo.curCurveIdx >= uvAnimInfo.t.Count - 1)
                {
                    v2 = Util.GetInterpolationByBezier(A, B, C, D, 1);
                    if (uvType == MaxCutsomAnimType.u_offset || uvType == MaxCutsomAnimType.v_offset)
                        uvAnimInfo.cur = -v2.y;
                    else
                        uvAnimInfo.cur = v2.y;
                    uvAnimInfo.curCurveIdx = 0;
                    uvAnimInfo.animFrame = animRange[0];
                    return;
                }
                else
                    GetBezierCps(uvAnimInfo, out A, out B, out C, out D);
            }
            v2 = Util.GetInterpolationByBezier(A, B, C, D, uvAnimInfo.localF);
            // Passing the end frame also rewinds, keeping the value at the overshooting point.
            if (v2.x > animRange[1])
            {
                if (uvType == MaxCutsomAnimType.u_offset || uvType == MaxCutsomAnimType.v_offset)
                    uvAnimInfo.cur = -v2.y;
                else
                    uvAnimInfo.cur = v2.y;
                uvAnimInfo.localF = 0;
                uvAnimInfo.curCurveIdx = 0;
                uvAnimInfo.animFrame = animRange[0];
                return;
            }
        }
        // Offsets are stored negated, and Update negates u again on write, so the u offset equals
        // the curve value while the v offset is its negation.
        if (uvType == MaxCutsomAnimType.u_offset || uvType == MaxCutsomAnimType.v_offset)
            uvAnimInfo.cur = -v2.y;
        else
            uvAnimInfo.cur = v2.y;
        //只走到一半的时候skip了，此时仍用srt为起点
        uvAnimInfo.animFrame = v2.x;
    }

    // Update is called once per frame
    void Update()
    {
        // The values written here come from the previous StartAnim call. A channel with no map
        // entry keeps the material's own value, because u is negated twice.
        Vector2 o = targetMaterial.GetTextureOffset("_MainTex");
        float u_offset = -o.x;
        if (animInfoMap.ContainsKey(MaxCutsomAnimType.u_offset))
            u_offset = animInfoMap[MaxCutsomAnimType.u_offset].cur;
        float v_offset = o.y;
        if (animInfoMap.ContainsKey(MaxCutsomAnimType.v_offset))
            v_offset = animInfoMap[MaxCutsomAnimType.v_offset].cur;
        targetMaterial.SetTextureOffset("_MainTex", new Vector2(-u_offset, v_offset));

        Vector2 t = targetMaterial.GetTextureScale("_MainTex");
        float u_tiling = t.x;
        if (animInfoMap.ContainsKey(MaxCutsomAnimType.u_tiling))
            u_tiling = animInfoMap[MaxCutsomAnimType.u_tiling].cur;
        float v_tiling = t.y;
        if (animInfoMap.ContainsKey(MaxCutsomAnimType.v_tiling))
            v_tiling = animInfoMap[MaxCutsomAnimType.v_tiling].cur;
        targetMaterial.SetTextureScale("_MainTex", new Vector2(u_tiling, v_tiling));

        foreach (var item in animInfoMap)
        {
            if (item.Value.vle.Count > 1)
                StartAnim(item.Key);
        }
    }

}
