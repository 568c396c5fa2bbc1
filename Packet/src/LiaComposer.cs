/*
 * Defines the input and output of composition: LiaComposeElement pairs a prefab with palette
 * textures, a reference texture and a target mesh, and LiaComposeResult holds the texture, canvas
 * rect, morphs and extra parameters, with helpers that turn the canvas rect into UV values and
 * look up morphs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LiaComposeElement
{
    public GameObject prefab;
    public List<Texture2D> palettes;
    public Texture2D refTexture;
    public Mesh targetMesh;
    public LiaComposeElement(GameObject prefab, List<Texture2D> palettes = null, Texture2D refTexture = null, Mesh targetMesh = null)
    {
        this.prefab = prefab;
        this.palettes = palettes;
        this.refTexture = refTexture;
        this.targetMesh = targetMesh;
    }

    /// <summary>
    /// Gives the prefab's Lia only when it has exactly one layer, no palette of its own and no
    /// target mesh; otherwise null. The check reads lia.palette, not this element's palettes.
    /// </summary>
    public Lia GetPureOneLayerRectLia()
    {
        var lia = prefab.GetComponent<Lia>();
        if (lia.layerCount != 1) return null;
        if (!lia.palette.IsNullOrEmpty()) return null;
        if (targetMesh != null) return null;
        return lia;
    }
}

public class LiaComposeResult
{
    public Texture texture;
    public Rect canvasRect;
    public List<Morph> morphs;
    /// <summary>
    /// Initialised here, so the parameterised constructor can call AddRange on it.
    /// </summary>
    public AnyMap extraParameter = new AnyMap();
    public LiaComposeResult() { }
    public LiaComposeResult(Texture texture, Rect canvasRect, List<Morph> morphs = null, AnyMap extraParameter = null)
    {
        this.texture = texture;
        this.canvasRect = canvasRect;
        this.morphs = morphs;
        this.extraParameter.AddRange(extraParameter);
    }

    /// <summary>
    /// Maps the canvas into UV space, for example x -0.5, y 0, width 2, height 1 gives offset
    /// (0.25, 0) and size (0.5, 1).
    /// </summary>
    public Rect GetNGUITextureUVRect()
    {
        var w = canvasRect.width;
        var h = canvasRect.height;
        return new Rect(-canvasRect.x / w, -canvasRect.y / h, 1f / w, 1f / h);
    }

    /// <summary>
    /// The same four numbers as GetNGUITextureUVRect, in the same order, packed into a Vector4.
    /// </summary>
    public Vector4 GetTextureTileAndOffset()
    {
        var w = canvasRect.width;
        var h = canvasRect.height;
        return new Vector4(-canvasRect.x / w, -canvasRect.y / h, 1f / w, 1f / h);
    }

    /// <summary>
    /// Takes the first morph's duration, or 0 when there are no morphs.
    /// </summary>
    public float GetMorphDurationDefault()
    {
        if (morphs != null && morphs.Count > 0)
        {
            return morphs[0].duration;
        }

        return 0f;
    }

    /// <summary>
    /// Matches on Morph.index rather than list position; returns null when nothing matches or
    /// morphs is null.
    /// </summary>
    public Morph GetMorphInfo(int morphIndex)
    {
        if (morphs != null)
        {
            for (int i = 0; i < morphs.Count; i++)
            {
                if (morphs[i].index == morphIndex)
                {
                    return morphs[i];
                }
            }
        }

        return null;
    }
}
