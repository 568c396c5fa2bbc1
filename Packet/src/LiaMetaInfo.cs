/// <summary>
/// Holds a copy of a LiaMeta's data apart from the component and answers rendering questions from
/// it. These include palette lookups and the shader type chosen from a skin tone and whether the
/// texture belongs to the face. They also cover a body part name taken from refName, with its
/// result cached, and a gloss texture found by explicit name or one built from skin tone and
/// gender.
/// </summary>
public class LiaMetaInfo
{
    public int width;
    public int height;
    public bool twoSided;
    public bool alphaBlend;
    public bool alphaTest;
    public string gloss;
    public int layerCount;
    public int coloredPartCount;
    public System.Collections.Generic.List<string> paletteNames = null;
    public System.Collections.Generic.List<int> palettePixelCount = null;
    public string refName;
    public string belongFace;
    public string belongExpression;
    /// <summary>
    /// The "?" sentinel means not yet computed; it differs from null, which is a valid cached
    /// result when there is no refName.
    /// </summary>
    private string cachedRelatedBodyPartName = uncached;
    private const string uncached = "?";
    /// <summary>
    /// Only its length, seven characters, is used: "m_skin_fc" yields the part name "fc".
    /// </summary>
    private const string refPartPrefix = "?_skin_";

    public LiaMetaInfo(LiaMeta source)
    {
        CopyInfo(source);
    }

    public void CopyInfo(LiaMeta source)
    {
        width = source.width;
        height = source.height;
        twoSided = source.twoSided;
        alphaBlend = source.alphaBlend;
        alphaTest = source.alphaTest;
        gloss = source.gloss;
        layerCount = source.layerCount;
        coloredPartCount = source.coloredPartCount;
        paletteNames = source.paletteNames.Clone();
        palettePixelCount = source.palettePixelCount.Clone();
        refName = source.refName;
        belongFace = source.belongFace;
        belongExpression = source.belongExpression;
    }

    public bool IsAlphaTestOrAlphaBlend()
    {
        return alphaTest || alphaBlend;
    }

    public bool IsFaceTexture()
    {
        return GetRelatedBodyPartName() == "fc";
    }

    public int GetPaletteCount()
    {
        return paletteNames == null ? 0 : paletteNames.Count;
    }

    /// <summary>
    /// Returns null when there are no palette names or the index is past the end.
    /// </summary>
    public string GetPaletteColorName(int pi)
    {
        if (paletteNames == null || pi >= paletteNames.Count)
        {
            return null;
        }
        return paletteNames[pi];
    }

    /// <summary>
    /// The checks run in order, so skin tone overrides the material's flags. With "liponly", a face
    /// texture gets AlphaBlendMask and any other texture gets AlphaTest. With "transparentBody" or
    /// "eyeonly", a face texture gets AlphaBlendFace. Any other tone starting with "transparent",
    /// or "eyebrowonly", always gives AlphaTest. Only after those does a face texture get Face,
    /// even when alphaBlend is set.
    /// </summary>
    public ShaderType GetShaderType(string skinTone)
    {
        bool transparentOrEyeOnly = skinTone == "transparentBody" || skinTone == "eyeonly";
        bool eyebrowOrTransparent = skinTone == "eyebrowonly" || skinTone.StartsWith("transparent");
        bool lipOnly = skinTone == "liponly";
        if (lipOnly && IsFaceTexture())
        {
            return ShaderType.AlphaBlendMask;
        }
        if (transparentOrEyeOnly && IsFaceTexture())
        {
            return ShaderType.AlphaBlendFace;
        }
        if (eyebrowOrTransparent || transparentOrEyeOnly || lipOnly)
        {
            return ShaderType.AlphaTest;
        }
        if (IsFaceTexture())
        {
            return ShaderType.Face;
        }
        if (alphaTest)
        {
            return ShaderType.AlphaTest;
        }
        if (alphaBlend)
        {
            return ShaderType.AlphaBlend;
        }
        return ShaderType.Opaque;
    }

    public string GetSkinRefLayerName()
    {
        return StringExtentions.IsNullOrEmpty(refName) ? null : refName;
    }

    /// <summary>
    /// The result is computed once per instance; later changes to refName are not seen.
    /// </summary>
    public string GetRelatedBodyPartName()
    {
        if (cachedRelatedBodyPartName != uncached)
        {
            return cachedRelatedBodyPartName;
        }
        cachedRelatedBodyPartName = GetSkinRefLayerName();
        if (cachedRelatedBodyPartName != null)
        {
            cachedRelatedBodyPartName = cachedRelatedBodyPartName.Substring(refPartPrefix.Length);
        }
        return cachedRelatedBodyPartName;
    }

    /// <summary>
    /// A gloss map exists when one is named explicitly or refName refers to an "_skin_ub" layer.
    /// </summary>
    public bool hasGlossMap()
    {
        return (refName != null && refName.Contains("_skin_ub")) || !StringExtentions.IsNullOrEmpty(gloss);
    }

    public UnityEngine.Texture2D GetGlossMap(string skinTone, Gender gender)
    {
        if (!hasGlossMap())
        {
            return null;
        }
        // Without an explicit name it is built from the skin tone, for example "tan" gives "tan#"
        // plus the gender name plus "_skin_ub_g".
        string glossName = StringExtentions.IsNullOrEmpty(gloss) ? skinTone + "#" + gender.ToString() + "_skin_ub_g" : gloss;
        return MonoSingleton<CachedAsset>.instance.GetAssetNow<UnityEngine.Texture2D>(AssetWhere.AssetBundle, glossName, true);
    }
}
