/*
 * Data classes describing a Lia: shader flags, morphs, image or simple layers with their texture
 * fragments, and eye outlines, plus methods that query and prepare them. The fields are filled
 * first, and LiaJson.Init must then run. It swaps and completes the eye outlines with the normals
 * that LiaEyePolygonMaker reads, and drops image layers that have no fragments.
 * LiaLayer.GetSubmeshes regroups a layer's fragments by texture pair.
 */
using System.Collections.Generic;
using UnityEngine;

// 解析されたシェーダ情報
public class ShaderInfo
{
    // シェーダの種類
    public bool twoSided;
    public bool alphaBlend;
    public bool alphaTest;

    public string gloss;

    public ShaderInfo()
    {
    }

    /// <summary>
    /// Copies each field of src.
    /// </summary>
    public ShaderInfo(ShaderInfo src)
    {
        twoSided = src.twoSided;
        alphaBlend = src.alphaBlend;
        alphaTest = src.alphaTest;
        gloss = src.gloss;
    }
}

// モーフ情報
public class MorphInfo
{
    public int i;
    public float w;
    public float d;
}

public class LiaLayerBase
{
    // 参照レイヤーかどうか
    // 参照先のレイヤー名称だけを持っている
    public string @ref = null;

    public bool IsRefLayer() { return @ref != null; }

    // 内部参照かどうか
    // 全部のレイヤーの下に挿入されるような参照レイヤー
    public string iref = null;

    public bool IsInternalRefLayer() { return iref != null; }

    /// <summary>
    /// A layer counts as an image layer only when it is neither a reference nor an internal
    /// reference.
    /// </summary>
    public virtual bool IsImageLayer() { return !IsRefLayer() && !IsInternalRefLayer(); }

    // パレット
    public string p = null;

    public bool HasPalette() { return p != null; }
    public string GetPaletteName() { return p; }

    // パレットのピクセルのうち何番目のピクセルのRGBを参照するか
    public int pi = 0;

    public int GetPaletteIndex() { return pi; }

    // 参照先のパレットに何ピクセル格納されているか
    public int pn = 0;

    public int GetPalettePixelCount() { return pn; }

    public LiaLayerBlendMode blendMode;
}

public class LiaSimpleLayer : LiaLayerBase
{
    // テクスチャ名、テクスチャアルファ名
    public string img = null;
    public string imga = null;

    // テクスチャ切り取る座標
    public float left, top, right, bottom;
}

public class LiaLayerFragment
{
    // テクスチャ名
    public string atlas = null;
    public string atlasa = null;

    // 切り取る座標
    public List<Vector2> from;

    // 配置する座標
    public List<Vector2> to;
}

public class LiaSubmesh
{
    public LiaLayer layer = null;

    // テクスチャ名、テクスチャアルファ名
    public string atlas = null;
    public string atlasa = null;

    public List<LiaLayerFragment> fragments = new List<LiaLayerFragment>();

    public LiaSubmesh(LiaLayer layer, string atlas, string atlasa)
    {
        this.layer = layer;
        this.atlas = atlas;
        this.atlasa = atlasa;
    }
}

public class LiaLayer : LiaLayerBase
{
    // 画像レイヤーの断片
    public List<LiaLayerFragment> fragments = null;

    /// <summary>
    /// LiaLayer also requires a fragments list; an empty list makes the layer invalid, and
    /// LiaJson.Init removes such layers.
    /// </summary>
    public override bool IsImageLayer() { return base.IsImageLayer() && fragments != null; }
    public bool IsInvalidLayer() { return IsImageLayer() && fragments.Count == 0; }

    /// <summary>
    /// Returns null for a missing or empty list, otherwise one submesh per texture pair.
    /// </summary>
    public List<LiaSubmesh> GetSubmeshes()
    {
        if (fragments == null || fragments.Count == 0) return null;

        var fragGroups = new Dictionary<string, string>(); // texname: texalphaname; 順序までは保持しない
        foreach (var f in fragments)
        {
            // A fragment without an atlas is keyed by its alpha name with that same name as value,
            // so a key equal to its value later marks an alpha-only group. A later fragment with
            // the same atlas replaces the alpha name recorded for it.
            if (f.atlas != null) fragGroups[f.atlas] = f.atlasa;
            else fragGroups[f.atlasa] = f.atlasa;
        }

        var result = new List<LiaSubmesh>();
        foreach (var texPair in fragGroups)
        {
            var texname = texPair.Key == texPair.Value ? null : texPair.Key;
            var texalphaname = texPair.Value;
            var layer = new LiaSubmesh(this, texname, texalphaname);

            // A fragment joins a group only when both names match exactly, so each fragment lands
            // in at most one group.
            foreach (var frag in fragments)
            {
                if (frag.atlas == texname && frag.atlasa == texalphaname)
                    layer.fragments.Add(frag);
            }

            result.Add(layer);
        }

        return result;
    }
}

// 片目分のポリゴン
public class LiaEyeSubPolygon
{
    // 上端の頂点列
    public List<Vector2> top;

    // 下端の頂点列
    public List<Vector2> bottom;

    // 上端の法線ベクトル列
    public List<Vector2> topNormal;

    // 下端の法線ベクトル列
    public List<Vector2> bottomNormal;

    // 左端のベクトル
    public Vector2 leftNormal;

    // 右端のベクトル
    public Vector2 rightNormal;

    /// <summary>
    /// Must run after top and bottom are set; the normals it fills are what LiaEyePolygonMaker
    /// reads.
    /// </summary>
    public void Init()
    {
        topNormal = CalcNormal(top, true);
        bottomNormal = CalcNormal(bottom, false);

        leftNormal = CalcSideNormal(true);
        rightNormal = CalcSideNormal(false);
    }

    /// <summary>
    /// Gives each point a unit vector whose x leans from −1 at the first point to 1 at the last, in
    /// proportion to its distance from the midpoint of the two end x values. At the ends a top
    /// normal is about (±0.64, −0.77) and a bottom normal about (±0.45, 0.89); at the center they
    /// are (0, −1) and (0, 1).
    /// </summary>
    private static List<Vector2> CalcNormal(List<Vector2> source, bool isTop)
    {
        var result = new List<Vector2>();

        var start = source[0].x;
        var end = source[source.Count - 1].x;
        var center = (start + end) / 2f;

        for (int i = 0; i < source.Count; i++)
        {
            // 法線ベクトルをななめにするための係数 [-1..1]
            // 目の中心から大体このくらいという情報なのでベジェ曲線でなく
            // 線形補完を使った
            var factor = (source[i].x - center) / (end - center);

            // 上側は上向き、下側は下向きに寄せる
            var vec = new Vector2(factor, isTop ? -1.2f : 2f);

            result.Add(vec.normalized);
        }

        return result;
    }

    /// <summary>
    /// Bisects the end top normal (0.64, −0.77) and the end bottom normal (0.45, 0.89), giving
    /// about (0.99, 0.11); the left side flips x.
    /// </summary>
    private Vector2 CalcSideNormal(bool forLeft)
    {
        var topNormal2 = new Vector2(1, -1.2f).normalized;
        var bottomNormal2 = new Vector2(1, 2).normalized;
        var sideNormal = (topNormal2 + bottomNormal2).normalized; // 右側

        return new Vector2(forLeft ? -sideNormal.x : sideNormal.x, sideNormal.y);
    }
}

// 両目のポリゴン
public class LiaEyePolygon
{
    // 内部参照名称
    public string iref = null;

    // 画像の左側のメッシュを右に、右側のメッシュを左に保持している

    // 左目
    public LiaEyeSubPolygon left = null;

    // 右目
    public LiaEyeSubPolygon right = null;

    /// <summary>
    /// Swaps the two only when both exist and the one named left starts further left, so afterwards
    /// left.top[0].x is at least right.top[0].x. A missing side is neither swapped nor initialized.
    /// </summary>
    public void Init()
    {
        if (left != null && right != null && left.top[0].x < right.top[0].x)
        {
            var tmp = left;
            left = right;
            right = tmp;
        }

        if (left != null) left.Init();
        if (right != null) right.Init();
    }
}

public class LiaJson
{
    // キャンバスサイズ
    public int w, h;

    public ShaderInfo shader;

    public List<LiaLayer> layers = null;
    public List<LiaSimpleLayer> simpleLayers = null;

    // メイクアップの種類
    // ない場合は通常のリア
    public string type = null;

    // 典型的にはFACE
    public string belong = null;

    // 目のポリゴン情報
    public LiaEyePolygon eyepolygon = null;

    // モーフ情報
    public List<MorphInfo> morphs = null;

    // 目線変更をブロックするかどうか
    public bool blockEyeLookAt = false;

    public void Init()
    {
        // 目の情報を補完
        if (eyepolygon != null) eyepolygon.Init();

        // isInvalidLayerのチェック
        if (layers != null)
        {
            // Walks backward so that RemoveAt does not shift entries not yet checked.
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                if (layers[i].IsInvalidLayer())
                    layers.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// When both lists are set, layers wins here and in GetLayer.
    /// </summary>
    public int GetLayerCount()
    {
        if (layers != null) return layers.Count;
        if (simpleLayers != null) return simpleLayers.Count;
        return 0;
    }

    /// <summary>
    /// The index is not checked here; the list indexer throws for an index outside the list.
    /// </summary>
    public LiaLayerBase GetLayer(int index)
    {
        if (layers != null) return layers[index];
        if (simpleLayers != null) return simpleLayers[index];
        return null;
    }

    /// <summary>
    /// Only the first layer's iref is read.
    /// </summary>
    public string GetInternalRefLayerName()
    {
        if (layers != null && layers.Count > 0)
            return layers[0].iref;
        else
            return null;
    }

    public bool IsNormalLia() { return layers != null; }
    public bool IsMakeupLia() { return !StringExtentions.IsNullOrEmpty(type); }

    /// <summary>
    /// True when simpleLayers is absent, belong is empty and an eye outline is present.
    /// </summary>
    public bool IsFaceExpressionBase() { return simpleLayers == null && StringExtentions.IsNullOrEmpty(belong) && eyepolygon != null; }

    public string GetMakeupType()
    {
        return type;
    }

    public LiaMakeupPolygonType GetMakeupPolygonType()
    {
        return GetMakeupPolygonType(type);
    }

    public static LiaMakeupPolygonType GetMakeupPolygonType(string makeupType)
    {
        // A null or unknown type falls through to default and is treated as line.
        switch (makeupType)
        {
            case "eyeliner":
            case "mascara":
                return LiaMakeupPolygonType.line;
            case "eyeshadow":
                return LiaMakeupPolygonType.area;
            default:
                return LiaMakeupPolygonType.line;
        }
    }
}
