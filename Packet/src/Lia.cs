using UnityEngine;
using System.Collections.Generic;

// a layered image made from a LiaJson: one child per layer (named by its index, "0", "1"...),
// palette textures, an optional skin reference layer and morphs; also the Lia asset naming rules
public class Lia : LiaMeta
{
	private const string expressionMarker = "@";
	private const string metaPostfix = "_meta";

	public bool blockEyeLookAt;
	public List<Texture2D> palette;
	public List<Morph> morphs;

	/// <summary>
	/// layer index =&gt; palette index; a missing or negative entry means the layer takes no
	/// palette.
	/// </summary>
	private List<int> paletteIdxByLayerIdx;
	private int refLayerIdx = -1;

	// name of a face part's image for an expression: "w_fdef_eyebrow@default", or "w_fdef@default" for the face base
	public static string LiaFaceElementName(string assetName, string expression, string facePart)
	{
		return (facePart.IsNullOrEmpty() ? assetName : assetName + "_" + facePart) + expressionMarker + expression;
	}

	public static string LiaMetaName(string assetName)
	{
		return assetName + metaPostfix;
	}

	// the expression in a face element name (without "!sd" or "%..." suffixes), or null
	public static string ExtractExpressionName(string name)
	{
		// only the text after the last "@" counts, e.g. "a@b%c" gives "b".
		int at = name.LastIndexOf(expressionMarker);
		if (at < 0)
		{
			return null;
		}
		string expression = name.Substring(at + 1);
		int end = expression.IndexOfAny(new[] { '!', '%' });
		return end < 0 ? expression : expression.Substring(0, end);
	}

	// later layers lie nearer the camera
	public static float GetZForLayerIndex(int layerIndex)
	{
		// e.g. layer 3 sits at z = -3, one unit in front of layer 2.
		return -layerIndex;
	}

	/// <summary>
	/// a null palette texture still gets a null name, so names keep one entry per palette, at the
	/// same index.
	/// </summary>
	public void SetInfo(int width, int height, int layerCount, int coloredPartCount, List<Texture2D> palette, List<int> palettePixelCount, List<int> paletteIdxByLayerIdx, string refName, int refLayerIdx, string belong)
	{
		var names = new List<string>();
		foreach (var p in palette)
		{
			names.Add(p == null ? null : p.name);
		}
		SetInfo(width, height, layerCount, coloredPartCount, names, palettePixelCount, refName, belong);
		this.palette = palette;
		this.paletteIdxByLayerIdx = paletteIdxByLayerIdx;
		this.refLayerIdx = refLayerIdx;
	}

	public void SetShaderInfo(ShaderInfo shaderInfo, Texture2D glossTexture)
	{
		SetShaderInfo(shaderInfo);
		// with no gloss texture the materials keep whatever _GlossTex they had.
		if (glossTexture == null)
		{
			return;
		}
		for (int i = 0; i < layerCount; i++)
		{
			MeshRenderer r = GetLayerRenderer(i);
			if (r != null)
			{
				foreach (var mat in r.sharedMaterials)
				{
					// sharedMaterials: every renderer using these materials sees the change, not
					// only this Lia.
					mat.SetTexture("_GlossTex", glossTexture);
				}
			}
		}
	}

	public void SetMorphInfo(List<MorphInfo> morphInfos)
	{
		morphs = new List<Morph>();
		foreach (var mi in morphInfos)
		{
			morphs.Add(new Morph(mi));
		}
	}

	private MeshRenderer GetLayerRenderer(int layerIdx)
	{
		// layers are found by child name, so each layer child must be named by its decimal index;
		// a missing child gives null.
		Transform layer = transform.Find(layerIdx.ToString());
		return layer == null ? null : layer.GetComponent<MeshRenderer>();
	}

	public void SetPalette(List<Texture2D> palettes)
	{
		palette = palettes;
		for (int i = 0; i < layerCount; i++)
		{
			// layers past the map, with a negative entry or with an entry past the new list keep
			// their current palette texture.
			int pi = paletteIdxByLayerIdx == null || i >= paletteIdxByLayerIdx.Count ? -1 : paletteIdxByLayerIdx[i];
			MeshRenderer r = GetLayerRenderer(i);
			if (pi < 0 || pi >= palettes.Count || r == null)
			{
				continue;
			}
			foreach (var mat in r.sharedMaterials)
			{
				mat.SetTexture("_PaletteTex", palettes[pi]);
			}
		}
	}

	public void SetRefTexture(Texture2D refTexture)
	{
		MeshRenderer r = GetLayerRenderer(refLayerIdx);
		if (r != null)
		{
			// sharedMaterial, so other users of the material get this texture too.
			r.sharedMaterial.mainTexture = refTexture;
		}
	}

	// hides the layers coloured by palettes from disablePaletteIdxStart on
	public void DisableLayersForIconRGB(int disablePaletteIdxStart)
	{
		for (int i = 0; i < layerCount; i++)
		{
			int pi = paletteIdxByLayerIdx == null || i >= paletteIdxByLayerIdx.Count ? -1 : paletteIdxByLayerIdx[i];
			MeshRenderer r = GetLayerRenderer(i);
			// layers with no palette index count as -1 and stay visible; this method never turns a
			// renderer back on.
			if (r != null && pi >= disablePaletteIdxStart)
			{
				r.enabled = false;
			}
		}
	}

	// lays every layer on the given polygon (makeup on a lip or eye shape)
	public void SetTargetMesh(Mesh targetMesh)
	{
		for (int i = 0; i < layerCount; i++)
		{
			MeshRenderer r = GetLayerRenderer(i);
			if (r == null)
			{
				continue;
			}
			// vertices go in before triangles, because Unity checks triangle indices against the
			// vertex array.
			Mesh mesh = r.GetComponent<MeshFilter>().mesh;
			mesh.vertices = targetMesh.vertices;
			mesh.triangles = targetMesh.triangles;
		}
	}

	// the part of the canvas (0..1) a layer's quad covers, or null when the layer has no quad
	public Rect? GetLayerCanvasRect(int layerIdx)
	{
		MeshRenderer r = GetLayerRenderer(layerIdx);
		if (r == null)
		{
			return null;
		}
		Vector3[] vertices = r.GetComponent<MeshFilter>().sharedMesh.vertices;
		// only a four-vertex quad is measured; a layer given another polygon by SetTargetMesh
		// returns null.
		if (vertices.Length != 4)
		{
			return null;
		}
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		foreach (var v in vertices)
		{
			minX = Mathf.Min(minX, v.x);
			minY = Mathf.Min(minY, v.y);
			maxX = Mathf.Max(maxX, v.x);
			maxY = Mathf.Max(maxY, v.y);
		}
		// vertices are centred on the canvas, so +0.5 moves them to 0..1; e.g. width 100 with x
		// from -50 to 0 gives x 0, width 0.5.
		return new Rect(minX / width + 0.5f, minY / height + 0.5f, (maxX - minX) / width, (maxY - minY) / height);
	}

	// a layer's colour texture, or its alpha texture when main is false
	public Texture2D GetLayerTexture(int layerIdx, bool main)
	{
		MeshRenderer r = GetLayerRenderer(layerIdx);
		if (r == null || r.sharedMaterial == null)
		{
			return null;
		}
		// null as well when the texture is not a Texture2D.
		return (main ? r.sharedMaterial.mainTexture : r.sharedMaterial.GetTexture("_AlphaTex")) as Texture2D;
	}
}
