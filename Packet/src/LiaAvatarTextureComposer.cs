/*
 * Builds one composed avatar texture from a list of asset elements by loading them asynchronously
 * and then passing them to LiaComposer.Compose. ComposeAsync starts a coroutine on the global
 * singleton and returns an AsyncRequest at once, which the coroutine fills when it finishes. The
 * coroutine works in three phases: it loads each element's prefab, then loads skin-tone reference
 * textures plus a facial-expression object for makeup parts, and finally builds one
 * LiaComposeElement per loaded prefab. Elements are matched to loaded assets purely by list index,
 * so every phase depends on keeping that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes one asset to compose: either a plain asset name, or a face element picked by facial
/// expression and face part, with optional palette names.
/// </summary>
public class LiaAvatarTextureComposeElement
{
    public string asset;
    public string facialExpression;
    public string facePart;
    public List<string> palette;
    
    public LiaAvatarTextureComposeElement() { }    
    
    /// <summary>
    /// A plain asset with no facial expression, so both full-name methods return the asset name
    /// unchanged.
    /// </summary>
    public LiaAvatarTextureComposeElement(string asset, List<string> palette = null) {
        this.asset = asset;
        this.palette = palette;
    }    
    
    public LiaAvatarTextureComposeElement(string asset, string facialExpression) {
        this.asset = asset;
        this.facialExpression = facialExpression;
    }    
    
    public LiaAvatarTextureComposeElement(string asset, string facialExpression, string facePart, List<string> palette = null) {
        this.asset = asset;
        this.facialExpression = facialExpression;
        this.facePart = facePart;
        this.palette = palette;
    }

    /// <summary>
    /// With no facial expression the name is the asset itself; otherwise Lia.LiaFaceElementName
    /// combines asset, expression and face part.
    /// </summary>
    public string GetAssetFullName()
    {
        return facialExpression == null
            ? asset
            : Lia.LiaFaceElementName(asset, facialExpression, facePart);
    }

    /// <summary>
    /// Same as GetAssetFullName but with the expression "default"; it is passed as the second name
    /// next to the primary one when the coroutine loads the object.
    /// </summary>
    public string GetAssetFullNameAlternative()
    {
        return facialExpression == null
            ? asset
            : Lia.LiaFaceElementName(asset, "default", facePart);
    }

    /// <summary>
    /// A non-null result makes the coroutine fetch a facial-expression object and take a target
    /// mesh from it for this element.
    /// </summary>
    public string GetMakeupType()
    {
        return Part.makeupParts.Contains(facePart)
            ? facePart
            : null;
    }
}

public class LiaAvatarTextureComposer
{
    /// <summary>
    /// Single-element overload that wraps the element in a one-item list.
    /// </summary>
    public static AsyncRequest<LiaComposeResult> ComposeAsync(string skinTone, 
                                                              LiaAvatarTextureComposeElement element,
                                                              bool permanentTexture,
                                                              Color? backgroundColor = null,
                                                              bool disableLayersForIconRGB = false,
                                                              int disablePaletteIdxStart = int.MaxValue,
                                                              Rect? canvasRect = null,
                                                              bool pendingTex = false)
    {
        return ComposeAsync(skinTone, new List<LiaAvatarTextureComposeElement> { element }, permanentTexture, backgroundColor, disableLayersForIconRGB, disablePaletteIdxStart, canvasRect, pendingTex);
    }
    
    /// <summary>
    /// Needs MonoSingleton&lt;GlobalSingleton&gt;.instance to run the coroutine; the caller polls
    /// or waits on the returned request for the result.
    /// </summary>
    public static AsyncRequest<LiaComposeResult> ComposeAsync(string skinTone, 
                                                              List<LiaAvatarTextureComposeElement> elements,
                                                              bool permanentTexture,
                                                              Color? backgroundColor = null,
                                                              bool disableLayersForIconRGB = false,
                                                              int disablePaletteIdxStart = int.MaxValue,
                                                              Rect? canvasRect = null,
                                                              bool pendingTex = false)
    {
        var asyncRequest = new AsyncRequest<LiaComposeResult>();
        MonoSingleton<GlobalSingleton>.instance.StartCoroutine(ComposeCoroutine(
            skinTone, elements, asyncRequest,
            permanentTexture, backgroundColor,
            disableLayersForIconRGB, disablePaletteIdxStart,
            canvasRect, pendingTex));
        
        return asyncRequest;
    }
    
    static IEnumerator ComposeCoroutine(string skinTone, 
                                        List<LiaAvatarTextureComposeElement> elements,
                                        AsyncRequest<LiaComposeResult> asyncRequest,
                                        bool permanentTexture,
                                        Color? backgroundColor = null,
                                        bool disableLayersForIconRGB = false,
                                        int disablePaletteIdxStart = int.MaxValue,
                                        Rect? canvasRect = null,
                                        bool pendingTex = false)
    {
        var assetRequests = new ABManager.ABOperationPool<ABLoadAssetOperationEx>();
        // Collected during the first loop, before any makeup handling, so an eyelid element placed
        // after a makeup element still counts; if several are given, the last one is used.
        string eyelidAssetName = null;
        for (int i = 0; i < elements.Count; i++) {
            var element = elements[i];
            if (element.facePart == "eyelid")
            {
                eyelidAssetName = element.asset;
            }

            // One request per element, so assetRequests[i] matches elements[i]; both later loops
            // depend on this index pairing.
            assetRequests.Add(LiaManager.GetLiaObjectAsync(element.GetAssetFullName(), element.GetAssetFullNameAlternative()));
        }

        // Polls once per frame until every prefab load has finished.
        while(!assetRequests.isDone)
        {
            yield return 0;
        }

        // Keyed by element index, so only elements that needed a reference texture get an entry.
        var refTexRequests = new ABManager.ABOperationPool<int, ABManager.ABLoadAssetOperation>();
        ABLoadAssetOperationEx liaFaceExpressionRequest = null;
        // With a null or empty skin tone, no reference textures are requested at all.
        bool hasSkin = !skinTone.IsNullOrEmpty();
        for (int i = 0; i < assetRequests.Count; i++)
        {
            var go = assetRequests[i].asset as GameObject;
            // Failed or non-GameObject loads are skipped here and with the same test in the third
            // loop, so the two loops see the same elements.
            if (go == null) continue;

            var lia = go.GetComponent<Lia>();
            if (hasSkin && !lia.refName.IsNullOrEmpty())
            {
                // For example, skin tone "t1" and refName "arm" request the asset "t1#arm".
                var refTexName = skinTone + "#" + lia.refName;
                refTexRequests.Add(i, ABManager.LoadAssetAsync(refTexName, null));
            }

            var element = elements[i];
            var makeupType = element.GetMakeupType();
            if (makeupType != null)
            {
                // The eyelid asset, when present, replaces the prefab's belongFace as the base
                // name. Only one request variable exists, so each later makeup element replaces
                // the earlier request, and all makeup parts take meshes from the last one started.
                var liaFaceExpression = new LiaAvatarTextureComposeElement(eyelidAssetName ?? lia.belongFace, element.facialExpression);
                liaFaceExpressionRequest = LiaManager.GetLiaObjectAsync(liaFaceExpression.GetAssetFullName(), liaFaceExpression.GetAssetFullNameAlternative());
            }
        }

        // Waits for the reference textures and, if one was started, the facial-expression load.
        while (!refTexRequests.isDone || (liaFaceExpressionRequest != null && !liaFaceExpressionRequest.isDone))
        {
            yield return 0;
        }

        List<LiaComposeElement> composeElems = new List<LiaComposeElement>();
        for (int i = 0; i < assetRequests.Count; i++)
        {
            ABManager.ABLoadAssetOperation refTexRequest;
            Texture2D refTexture = null;
            // Elements without an entry, or whose load did not yield a Texture2D, keep a null
            // reference texture.
            if (refTexRequests.TryGetValue(i, out refTexRequest))
            {
                refTexture = refTexRequest.asset as Texture2D;
            }

            var element = elements[i];
            var go = assetRequests[i].asset as GameObject;
            if (go == null) continue;

            var makeupType = element.GetMakeupType();
            Mesh targetMesh = null;
            if (makeupType != null)
            {
                // Not null here: a non-null makeup type on a loaded prefab already set this
                // request in the second loop.
                var faceExpObj = liaFaceExpressionRequest.asset as GameObject;
                if (faceExpObj != null)
                {
                    var liaFaceExp = faceExpObj.GetComponent<LiaFacialExpression>();
                    // LiaJson maps the makeup type to the polygon type that selects the mesh.
                    targetMesh = liaFaceExp.GetMesh(LiaJson.GetMakeupPolygonType(makeupType));
                }
            }
            composeElems.Add(new LiaComposeElement(go, GetActualPalette(element.palette), refTexture, targetMesh));
        }

        // Compose runs synchronously in the coroutine's final step, and the request is completed
        // only after it returns.
        LiaComposeResult result = LiaComposer.Compose(composeElems, permanentTexture, backgroundColor, disableLayersForIconRGB, disablePaletteIdxStart, canvasRect, pendingTex);
        asyncRequest.Set(true, result);
    }

    /// <summary>
    /// Resolves names through LiaPaletteManager while keeping their positions: a null name gives a
    /// null entry, so slot i still matches name i. A null list returns null, not an empty list.
    /// </summary>
    static List<Texture2D> GetActualPalette(List<string> paletteNames)
    {
        if (paletteNames == null) return null;
        var actualPalette = new List<Texture2D>();
        for (int i = 0; i < paletteNames.Count; i++)
        {
            var name = paletteNames[i];
            actualPalette.Add(name == null ? null : Singleton<LiaPaletteManager>.instance.Get(name));
        }

        return actualPalette;
    }
}
