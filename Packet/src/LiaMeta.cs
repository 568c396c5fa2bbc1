/// <summary>
/// Component holding a lia image's size, layer count, palette lists, shader flags, reference layer
/// name and owning face and expression. It is filled through SetInfo and SetShaderInfo, or copied
/// wholesale from another LiaMeta, as LiaObjectMaker does from a Lia.
/// </summary>
public class LiaMeta : LiaBase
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

    /// <summary>
    /// The lists are stored as given, not copied. A non-empty belong must contain a '#', because it
    /// is split into face and expression: "round#smile" gives "round" and "smile". A null or empty
    /// belong leaves both fields as they were.
    /// </summary>
    public void SetInfo(int width, int height, int layerCount, int coloredPartCount, System.Collections.Generic.List<string> paletteNames, System.Collections.Generic.List<int> palettePixelCount, string refName, string belong)
    {
        this.width = width;
        this.height = height;
        this.layerCount = layerCount;
        this.paletteNames = paletteNames;
        this.palettePixelCount = palettePixelCount;
        this.refName = refName;
        if (!StringExtentions.IsNullOrEmpty(belong))
        {
            string[] parts = belong.Split('#');
            belongFace = parts[0];
            belongExpression = parts[1];
        }
        this.coloredPartCount = coloredPartCount;
    }

    /// <summary>
    /// A null shaderInfo leaves all four shader fields unchanged.
    /// </summary>
    public void SetShaderInfo(ShaderInfo shaderInfo)
    {
        if (shaderInfo == null)
        {
            return;
        }
        twoSided = shaderInfo.twoSided;
        alphaBlend = shaderInfo.alphaBlend;
        alphaTest = shaderInfo.alphaTest;
        gloss = shaderInfo.gloss;
    }
}
