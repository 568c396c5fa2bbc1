/*
 * Holds the makeup meshes built by LiaEyePolygonMaker; GetMesh returns the first whose name ends
 * with the polygon type's name, or null if none matches.
 */
using System.Collections.Generic;
using UnityEngine;

// メイクアップを行うカスタムUIのための解析情報
public class LiaFacialExpression : LiaBase
{
    // 分類済みのポリゴン
    public List<Mesh> eyePolygons = new List<Mesh>();

    public Mesh GetMesh(LiaMakeupPolygonType polygonType)
    {
        var nameEnding = polygonType.ToString();
        for (int i = 0; i < eyePolygons.Count; i++)
        {
            var polygon = eyePolygons[i];
            if (polygon.name.EndsWith(nameEnding))
            {
                return polygon;
            }
        }
        return null;
    }
}
