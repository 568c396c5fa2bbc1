/// <summary>
/// Builds lia GameObjects from a JSON text asset. If the JSON names an internal reference layer,
/// only that name is returned. Otherwise normal and makeup lias are added under the text asset's
/// name. A companion meta object is added for the default expression or when there is none, and a
/// face expression base object is added when the JSON marks one.
/// </summary>
public class LiaObjectMaker
{
    public const string onskinLayerNameMarker = "=";
    public const string spillToOtherPartLayerNameMarker = "&";

    public static LiaObjectMakeResult CreateLiaObject(string path, UnityEngine.TextAsset liaJsonString)
    {
        LiaJson json = JsonMapper.Deserialize<LiaJson>(liaJsonString.text);
        json.Init();
        string internalRefLayerName = json.GetInternalRefLayerName();
        if (internalRefLayerName != null)
        {
            return new LiaObjectMakeResult(internalRefLayerName);
        }
        LiaObjectMakeResult result = new LiaObjectMakeResult();
        string name = liaJsonString.name;
        // A layer is plain when its name contains neither the on-skin marker "=" nor the spill
        // marker "&".
        bool plainLayer = !(name.Contains(onskinLayerNameMarker) || name.Contains(spillToOtherPartLayerNameMarker));
        Lia lia = null;
        if (json.IsNormalLia())
        {
            lia = new LiaSingleImageMaker().CreateNormalImageLia(path, json, plainLayer);
            result.Add(liaJsonString.name, lia.gameObject);
        }
        if (json.IsMakeupLia())
        {
            UnityEngine.Mesh mesh = new LiaEyePolygonMaker().CreateMesh(json.w, json.h, json.GetMakeupPolygonType(), json.eyepolygon);
            lia = new LiaSingleImageMaker().CreatePolygonProvidedImageLia(path, json, mesh);
            result.Add(liaJsonString.name, lia.gameObject);
        }
        // The meta object copies whichever lia was built last and is keyed by the meta name
        // derived from the asset name.
        if (lia != null)
        {
            string expressionName = Lia.ExtractExpressionName(name);
            if (expressionName == null || expressionName == "default")
            {
                UnityEngine.GameObject metaObj = new UnityEngine.GameObject();
                LiaMeta meta = metaObj.AddComponent<LiaMeta>();
                meta.CopyInfo(lia);
                result.Add(Lia.LiaMetaName(liaJsonString.name), metaObj);
            }
        }
        if (json.IsFaceExpressionBase())
        {
            UnityEngine.GameObject baseObj = new LiaEyePolygonMaker().Create(json.w, json.h, json.eyepolygon);
            result.Add(liaJsonString.name, baseObj);
        }
        return result;
    }
}
