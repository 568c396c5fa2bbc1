/*
 * Renders a list of prefab-based elements into one texture and wraps it in a LiaComposeResult.
 * Compose first tries a shortcut that hands back a single layer's existing texture when only one
 * element is given and the texture need not be permanent. Otherwise it instantiates every prefab
 * and applies each element's reference texture, palettes, icon layer hiding and target mesh to its
 * Lia component. It then renders all instances together through LiaRenderer and destroys them.
 * Morphs and the eye look-at block flag collected from the instances travel back in the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiaComposer
{
    // 全ての構成要素を1つのテクスチャにマージする
    static public LiaComposeResult Compose(
        List<LiaComposeElement> elements, 
        bool permanentTexture,
        Color? backgroundColor = null, 
        bool disableLayersForIconRGB = false, 
        int disablePaletteIdxStart = Int32.MaxValue,
        Rect? canvasRect = null,
        bool pendingTex = false)
    {
        // The shortcut returns a texture that already exists rather than a fresh render, so it is
        // only tried when the caller does not ask for a permanent texture.
        if (!permanentTexture)
        {
            var pureOneLayer = CheckPureOneLayer(elements);
            if (pureOneLayer != null) return pureOneLayer;
        }

        var renderObjects = new List<GameObject>();
        bool blockEyeLookAt = false;
        List<Morph> morphs = null;

        for (int i = 0; i < elements.Count; i++)
        {
            var elem = elements[i];
            
            // 構成要素のプレハブをレンダリングオブジェクトとしてリストに登録する
            var renderObject = GameObject.Instantiate<GameObject>(elem.prefab);
            renderObject.SetActive(true);
            RenderUtil.ReapplyShaders(renderObject);
            renderObjects.Add(renderObject);
            var lia = renderObject.GetComponent<Lia>();

            // When several elements carry morphs, the last one in the list wins.
            if (!lia.morphs.IsNullOrEmpty())
                morphs = lia.morphs;

            // 参照テクスチャが設定されている場合は登録
            if (elem.refTexture != null)
                lia.SetRefTexture(elem.refTexture);

            // パレットが登録されている場合は登録
            if (elem.palettes != null)
                lia.SetPalette(elem.palettes);

            // アイコンレンダリング時に無効にすべきレイヤーを非表示に設定する
            if (disableLayersForIconRGB)
                lia.DisableLayersForIconRGB(disablePaletteIdxStart);

            // メイクアップ時にリップ等のポリゴンを登録
            if (elem.targetMesh != null)
                lia.SetTargetMesh(elem.targetMesh);

            // The flags are ORed, so one blocking element blocks the whole result.
            blockEyeLookAt |= lia.blockEyeLookAt;
        }

        // 目線変更ブロック時にはその情報を持たせる
        AnyMap meta = null;
        if (blockEyeLookAt)
        {
            meta = new AnyMap(); 
            meta.Add("blockEyeLookAt", blockEyeLookAt);
        }

        // すべてのオブジェクトをレンダリング
        var t = LiaRenderer.Render(renderObjects, permanentTexture, backgroundColor, canvasRect);

        // Clears a frame with alpha 0 around the rendered texture: two rows at the bottom and at
        // the top, and three columns at the left and at the right. Each buffer is sized to exactly
        // one such block, width × 2 or height × 3 pixels.
        if (permanentTexture && pendingTex) {
            Texture2D tex2d = t as Texture2D;
            Color32[] widPixels = new Color32[tex2d.width * 2];
            for(int i=0; i < tex2d.width * 2; ++i)
                widPixels[i] = new Color(255f, 255f, 255f, 0f);

            Color32[] heiPixels = new Color32[tex2d.height * 3];
            for(int i=0; i < tex2d.height * 3; ++i)
                heiPixels[i] = new Color(255f, 255f, 255f, 0f);

            tex2d.SetPixels32(0, 0, tex2d.width, 2, widPixels);
            tex2d.SetPixels32(0, tex2d.height - 2, tex2d.width, 2, widPixels);
            tex2d.SetPixels32(0, 0, 3, tex2d.height, heiPixels);
            tex2d.SetPixels32(tex2d.width - 3, 0, 3, tex2d.height, heiPixels);
            // Clamp keeps samples at the edges from wrapping to the opposite side, and Apply
            // uploads the changed pixels.
            tex2d.wrapMode = TextureWrapMode.Clamp;
            tex2d.Apply();
        }

        // 作成したレンダリングオブジェクトを破棄
        renderObjects.ForEach(go =>
        {
            // Deactivating first hides the copies at once, since Destroy only takes effect later
            // in the frame.
            go.SetActive(false);
            GameObject.Destroy(go);
        });

        // Without a canvasRect the result covers the full unit rect.
        return new LiaComposeResult(t, canvasRect ?? new Rect(0f, 0f, 1f, 1f), morphs, meta);
    }

    static private LiaComposeResult CheckPureOneLayer(List<LiaComposeElement> components)
    {
        // A null return at any step sends Compose down the full render path.
        if (components.Count != 1) return null;

        var comp = components[0];

        var pureLia = comp.GetPureOneLayerRectLia();
        if (pureLia == null) return null;

        var canvasRect = pureLia.GetLayerCanvasRect(0);
        if (!canvasRect.HasValue) return null;

        // A layer with a refName takes the element's reference texture; otherwise layer 0's own
        // texture is used.
        var tex = !StringExtentions.IsNullOrEmpty(pureLia.refName) ? comp.refTexture : pureLia.GetLayerTexture(0, true);
        if (tex == null) return null;

        // This result carries no morphs and no meta, so blockEyeLookAt is not reported on the
        // shortcut path.
        return new LiaComposeResult(tex, canvasRect.Value, null, null);
    }
}
