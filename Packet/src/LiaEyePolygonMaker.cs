/*
 * Builds flat meshes in canvas space around both eyes for makeup, one per LiaMakeupPolygonType,
 * from the outlines in a LiaEyePolygon. CreateMesh resets the shared vertex, uv, triangle and weld
 * lists, derives band widths and the roof line from the canvas height, and hands off to the line
 * or area builder. For each eye, that builder offsets the outline along its normals, fills the
 * space between rows with CreateMeshBetween and closes the ends with CreateTetragonMesh or
 * CreateTriangleMesh. Every vertex goes through AddVert, which keeps vertices and uv index-aligned
 * and converts canvas pixels to centered mesh coordinates. The builders record in weldMap, index
 * for index, which edge vertices of one patch pair with those of a neighbouring patch.
 */
using System.Collections.Generic;
using UnityEngine;

// 目用のPolygon作成クラス
// メイクアップ用を作るんだよ！
public class LiaEyePolygonMaker
{
    /// <summary>
    /// vertices and uv are filled together by AddVert, so an index in triangles names the same
    /// point in both lists.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uv = new List<Vector2>();
    private List<int> triangles = new List<int>();
    /// <summary>
    /// Maps an edge vertex index to the index of its paired vertex in another patch.
    /// </summary>
    private Dictionary<int, int> weldMap = new Dictionary<int, int>();

    /// <summary>
    /// Canvas size; w2 and h2 are its halves by integer division, so an odd width of 513 gives 256.
    /// </summary>
    private int w;
    private int h;
    private int w2;
    private int h2;

    /// <summary>
    /// All band widths are fractions of the canvas height, not the width: with a height of 1024 the
    /// top, bottom and outside lengths come to 100 pixels and the inside length to about 65.
    /// </summary>
    private const float lineMakeupTopRatio = 0.09765625f;
    private const float lineMakeupBottomRatio = 0.09765625f;
    private const float lineMakeupInsideRatio = 0.06347656f;
    private const float lineMakeupOutsideRatio = 0.09765625f;

    /// <summary>
    /// With a canvas height of 512 the roof line lies at y = 128 in canvas pixels.
    /// </summary>
    private const float areaMakeupRoofRatio = 0.25f;

    /// <summary>
    /// Each patch is split into segmentCount steps in each direction, so it has segmentCount + 1
    /// rows and columns of vertices.
    /// </summary>
    private const int segmentCount = 2;

    private LiaEyePolygon eyePolygon;

    private float topLength;
    private float bottomLength;
    private float insideLength;
    private float outsideLength;
    private float roofPosY;

    public LiaEyePolygonMaker()
    {
    }

    private void Init()
    {
        vertices.Clear();
        uv.Clear();
        triangles.Clear();
        weldMap.Clear();
    }

    /// <summary>
    /// Returns a new object on layer 31 whose LiaFacialExpression holds one mesh for each
    /// LiaMakeupPolygonType value, in Enum.GetValues order. Each mesh is named after its value,
    /// which is what LiaFacialExpression.GetMesh looks for.
    /// </summary>
    public GameObject Create(int canvasWidth, int canvasHeight, LiaEyePolygon eyePolygon)
    {
        var go = new GameObject();
        go.layer = 31;
        go.transform.localPosition = Vector3.zero;

        var fe = go.AddComponent<LiaFacialExpression>();

        foreach (LiaMakeupPolygonType type in System.Enum.GetValues(typeof(LiaMakeupPolygonType)))
        {
            var m = CreateMesh(canvasWidth, canvasHeight, type, eyePolygon);
            fe.eyePolygons.Add(m);
        }

        return go;
    }

    public Mesh CreateMesh(int canvasWidth, int canvasHeight, LiaMakeupPolygonType eyePolygonType, LiaEyePolygon eyePolygon)
    {
        // Init must run first so that vertices, triangles and weld entries from an earlier call do
        // not leak into this mesh; all state lives in fields, so one instance builds one mesh at a
        // time.
        Init();

        w = canvasWidth;
        h = canvasHeight;
        w2 = canvasWidth / 2;
        h2 = canvasHeight / 2;

        this.eyePolygon = eyePolygon;

        topLength = canvasHeight * lineMakeupTopRatio;
        bottomLength = canvasHeight * lineMakeupBottomRatio;
        insideLength = canvasHeight * lineMakeupInsideRatio;
        outsideLength = canvasHeight * lineMakeupOutsideRatio;

        roofPosY = canvasHeight * areaMakeupRoofRatio;

        // A type without a case here leaves the lists empty and yields an empty mesh.
        switch (eyePolygonType)
        {
            case LiaMakeupPolygonType.area:
                CreateAreaMakeupMesh();
                break;

            case LiaMakeupPolygonType.line:
                CreateLineMakeupMesh();
                break;
        }

        // The initializer assigns vertices before triangles; Unity checks triangle indices against
        // the vertex count already set, so this order matters.
        return new Mesh()
        {
            name = eyePolygonType.ToString(),
            vertices = vertices.ToArray(),
            uv = uv.ToArray(),
            triangles = triangles.ToArray(),
        };
    }

    private void CreateLineMakeupMesh()
    {
        // The inside and outside lengths go to opposite sides for the two eyes, and the bool
        // mirrors the diagonals chosen in CreateMeshBetween, so the eyes are built as mirror
        // images.
        CreateLineMakeupMeshForOneEye(eyePolygon.right, outsideLength, insideLength, false);
        CreateLineMakeupMeshForOneEye(eyePolygon.left, insideLength, outsideLength, true);
        WeldByWeldMap();
    }

    private void CreateAreaMakeupMesh()
    {
        CreateAreaMakeupMeshForOneEye(eyePolygon.right, outsideLength, insideLength, false);
        CreateAreaMakeupMeshForOneEye(eyePolygon.left, insideLength, outsideLength, true);
        WeldByWeldMap();
    }

    /// <summary>
    /// Builds the line band for one eye. It has a strip from the offset bottom row up to the eye's
    /// bottom edge, a strip from the eye's top edge out to the offset top row, triangles across the
    /// eye between its two edges, and a 3×3 patch at each end.
    /// </summary>
    private void CreateLineMakeupMeshForOneEye(LiaEyeSubPolygon subMesh, float leftSideLength, float rightSideLength, bool isLeftEye)
    {
        // The outer rows lie topLength and bottomLength away from the outline along each point's
        // normal, with crossing offsets merged by GetBeveled.
        var top = GetBeveled(subMesh.top, subMesh.topNormal, topLength, true);
        var bottom = GetBeveled(subMesh.bottom, subMesh.bottomNormal, bottomLength, false);
        // Both end points start from the first and last vertex of the bottom outline, pushed out
        // along the side normals.
        var leftEnding = GetExtendedPosition(subMesh.bottom, subMesh.leftNormal, leftSideLength, true);
        var rightEnding = GetExtendedPosition(subMesh.bottom, subMesh.rightNormal, rightSideLength, false);

        List<int> beveledBottomToInsideIdx;
        List<int> beveledBottomToOutsideIdx;
        List<int> insideToTopIdx;
        List<int> outsideToTopIdx;
        // The out lists come back as the strip's bottom row, top row, left column and right
        // column; here the top row lies on the eye's bottom edge.
        CreateMeshBetween(bottom, subMesh.bottom, isLeftEye, out beveledBottomToInsideIdx, out beveledBottomToOutsideIdx, out outsideToTopIdx, out insideToTopIdx);

        List<int> beveledTopToOutsideIdx;
        List<int> beveledTopToInsideIdx;
        List<int> outEdgeToTopIdx;
        List<int> inEdgeToTopIdx;
        CreateMeshBetween(subMesh.top, top, !isLeftEye, out beveledTopToInsideIdx, out beveledTopToOutsideIdx, out outEdgeToTopIdx, out inEdgeToTopIdx);

        // Reuses the eye-bottom row of the first strip and the eye-top row of the second and adds
        // only triangles, so the opening between the two outlines is filled without new vertices.
        CreateMeshBetween(beveledBottomToOutsideIdx, beveledTopToInsideIdx, isLeftEye);

        // Column lists run from row 0 upward. Reversing them makes them start at the eye outline
        // and end at the offset row, the same direction as the corner patch edges paired with them
        // below.
        outsideToTopIdx.Reverse();
        insideToTopIdx.Reverse();

        var lastIdx = subMesh.top.Count - 1;
        List<int> scopeTopToRight, endingTopToBottomIdx;
        // The right corner patch spans from the last top-outline point through the offset bottom
        // end and rightEnding to the offset top end; the left one does the same at index 0 in
        // mirrored order.
        CreateTetragonMesh(subMesh.top[lastIdx], bottom[lastIdx], rightEnding, top[lastIdx], out scopeTopToRight, out endingTopToBottomIdx);
        List<int> scopeTopToLeft, endingTopToLeftIdx;
        CreateTetragonMesh(subMesh.top[0], top[0], leftEnding, bottom[0], out scopeTopToLeft, out endingTopToLeftIdx);

        // Pairs each strip column vertex with the vertex at the same step along a corner patch
        // edge; both sides hold segmentCount + 1 entries, so the indices line up.
        for (int i = 0; i < outsideToTopIdx.Count; i++)
            weldMap[outsideToTopIdx[i]] = endingTopToLeftIdx[i];

        for (int i = 0; i < insideToTopIdx.Count; i++)
            weldMap[insideToTopIdx[i]] = scopeTopToRight[i];

        for (int i = 0; i < outEdgeToTopIdx.Count; i++)
            weldMap[outEdgeToTopIdx[i]] = scopeTopToLeft[i];

        for (int i = 0; i < inEdgeToTopIdx.Count; i++)
            weldMap[inEdgeToTopIdx[i]] = endingTopToBottomIdx[i];

        // The end vertices of the two reused rows are paired with the first vertex of the corner
        // patch edges.
        weldMap[beveledBottomToOutsideIdx[0]] = endingTopToLeftIdx[0];
        weldMap[beveledBottomToOutsideIdx[beveledBottomToOutsideIdx.Count - 1]] = scopeTopToRight[0];
        weldMap[beveledTopToInsideIdx[0]] = endingTopToLeftIdx[0];
        weldMap[beveledTopToInsideIdx[beveledTopToInsideIdx.Count - 1]] = scopeTopToRight[0];
    }

    /// <summary>
    /// Builds the area band for one eye. It has a strip from the offset bottom row up to the bottom
    /// outline and a strip from the bottom outline to the flat roof. At each end it adds an
    /// axis-aligned rectangle reaching the roof and a triangle joining the outline end, the offset
    /// end and the rectangle's outer corner.
    /// </summary>
    private void CreateAreaMakeupMeshForOneEye(LiaEyeSubPolygon subMesh, float leftSideLength, float rightSideLength, bool isLeftEye)
    {
        var bottom = subMesh.bottom;
        // The roof row keeps the outline's x values, so the upper strip has straight vertical
        // columns.
        var roof = GetAreaMakeupRoof(bottom);
        var beveledBottom = GetBeveled(bottom, subMesh.bottomNormal, bottomLength, false);

        List<int> beveledBottomToInsideIdx;
        List<int> beveledBottomToOutsideIdx;
        List<int> insideToTopIdx;
        List<int> outsideToTopIdx;
        CreateMeshBetween(beveledBottom, bottom, isLeftEye, out beveledBottomToInsideIdx, out beveledBottomToOutsideIdx, out outsideToTopIdx, out insideToTopIdx);

        List<int> bottomToTopOutsideIdx;
        List<int> bottomToTopInsideIdx;
        List<int> outEdgeToTopIdx;
        List<int> inEdgeToTopIdx;
        // Unlike the first call, this one receives the strip's left column as inEdgeToTopIdx and
        // its right column as outEdgeToTopIdx.
        CreateMeshBetween(bottom, roof, !isLeftEye, out bottomToTopInsideIdx, out bottomToTopOutsideIdx, out inEdgeToTopIdx, out outEdgeToTopIdx);

        outsideToTopIdx.Reverse();
        insideToTopIdx.Reverse();

        var lastIdx = bottom.Count - 1;
        List<int> scopeRightToTopIdx, rightSideToTopIdx, endingTopToOutsideIdx, scopeLeftToTopIdx;
        // Each rectangle is the side length wide and reaches from the outline end's y to roofPosY.
        CreateTetragonMesh(bottom[lastIdx], new Vector2(bottom[lastIdx].x + rightSideLength, bottom[lastIdx].y), new Vector2(bottom[lastIdx].x + rightSideLength, roofPosY), new Vector2(bottom[lastIdx].x, roofPosY), out scopeRightToTopIdx, out rightSideToTopIdx);
        CreateTetragonMesh(bottom[0], new Vector2(bottom[0].x, roofPosY), new Vector2(bottom[0].x - leftSideLength, roofPosY), new Vector2(bottom[0].x - leftSideLength, bottom[0].y), out scopeLeftToTopIdx, out endingTopToOutsideIdx);

        List<int> endingToRight, endingTopToInsideIdx, endingToLeft, endingLeftToTopIdx;
        CreateTriangleMesh(bottom[lastIdx], beveledBottom[lastIdx], new Vector2(bottom[lastIdx].x + rightSideLength, bottom[lastIdx].y), out endingToRight, out endingTopToInsideIdx);
        CreateTriangleMesh(bottom[0], new Vector2(bottom[0].x - leftSideLength, bottom[0].y), beveledBottom[0], out endingLeftToTopIdx, out endingToLeft);

        for (int i = 0; i < outsideToTopIdx.Count; i++)
            weldMap[outsideToTopIdx[i]] = endingToLeft[i];

        for (int i = 0; i < insideToTopIdx.Count; i++)
            weldMap[insideToTopIdx[i]] = endingToRight[i];

        for (int i = 0; i < inEdgeToTopIdx.Count; i++)
            weldMap[inEdgeToTopIdx[i]] = scopeLeftToTopIdx[i];

        for (int i = 0; i < outEdgeToTopIdx.Count; i++)
            weldMap[outEdgeToTopIdx[i]] = rightSideToTopIdx[i];

        // Index 0 of both triangle edge lists is the same vertex, the triangle's lb corner, so
        // entry 0 maps it to itself rather than to the rectangle.
        for (int i = 0; i < endingTopToInsideIdx.Count; i++)
            weldMap[endingTopToInsideIdx[i]] = i == 0 ? endingToRight[0] : scopeRightToTopIdx[i];

        for (int i = 0; i < endingLeftToTopIdx.Count; i++)
            weldMap[endingLeftToTopIdx[i]] = i == 0 ? endingToLeft[0] : endingTopToOutsideIdx[i];

        // The upper strip's bottom row and the lower strip's top row are built from the same
        // outline points, so they are paired point for point.
        for (int i = 0; i < bottomToTopInsideIdx.Count; i++)
            weldMap[bottomToTopInsideIdx[i]] = beveledBottomToOutsideIdx[i];

        // Every vertex at an outline end is pointed at a triangle's corner vertex, replacing some
        // entries set in the loops above.
        weldMap[inEdgeToTopIdx[0]] = endingToLeft[0];
        weldMap[outEdgeToTopIdx[0]] = endingToRight[0];
        weldMap[scopeLeftToTopIdx[0]] = endingToLeft[0];
        weldMap[rightSideToTopIdx[0]] = endingToRight[0];
        weldMap[beveledBottomToOutsideIdx[0]] = endingToLeft[0];
        weldMap[beveledBottomToOutsideIdx[beveledBottomToOutsideIdx.Count - 1]] = endingToRight[0];
        weldMap[bottomToTopInsideIdx[0]] = endingToLeft[0];
        weldMap[bottomToTopInsideIdx[bottomToTopInsideIdx.Count - 1]] = endingToRight[0];
    }

    /// <summary>
    /// Adds a (segmentCount + 1) × (segmentCount + 1) grid spread bilinearly over the quad lb, rb,
    /// rt, lt, plus two triangles per cell. toRightIdxs returns the first row, from lb to rb, and
    /// toTopIdxs the first vertex of each row, from lb to lt.
    /// </summary>
    private void CreateTetragonMesh(
        Vector2 lb,
        Vector2 rb,
        Vector2 rt,
        Vector2 lt,
        out List<int> toRightIdxs,
        out List<int> toTopIdxs)
    {
        toRightIdxs = new List<int>();
        toTopIdxs = new List<int>();

        var startIdx = vertices.Count;

        for (int topVertexIdx = 0; topVertexIdx <= segmentCount; topVertexIdx++)
        {
            toTopIdxs.Add(vertices.Count);

            for (int rightVertexIdx = 0; rightVertexIdx <= segmentCount; rightVertexIdx++)
            {
                if (topVertexIdx == 0) toRightIdxs.Add(vertices.Count);

                // Multiplying a Vector2 by an int converts the int to float, so rightVertexIdx /
                // segmentCount is not truncated: step 1 of 2 lands at the midpoint.
                var l = lb + (rb - lb) * rightVertexIdx / segmentCount;
                var r = lt + (rt - lt) * rightVertexIdx / segmentCount;
                var pos = l + (r - l) * topVertexIdx / segmentCount;

                AddVert(pos);
            }
        }

        for (int topPolyIdx = 0; topPolyIdx < segmentCount; topPolyIdx++)
        {
            for (int rightPolyIdx = 0; rightPolyIdx < segmentCount; rightPolyIdx++)
            {
                // Vertices were added row by row, so the cell at (row, col) has its lower-left
                // corner at startIdx + row × (segmentCount + 1) + col. With segmentCount 2 the
                // first cell uses indices 0, 1, 3 and 4 after startIdx.
                var blIdx = startIdx + topPolyIdx * (segmentCount + 1) + rightPolyIdx;
                var brIdx = startIdx + topPolyIdx * (segmentCount + 1) + rightPolyIdx + 1;
                var tlIdx = startIdx + (topPolyIdx + 1) * (segmentCount + 1) + rightPolyIdx;
                var trIdx = startIdx + (topPolyIdx + 1) * (segmentCount + 1) + rightPolyIdx + 1;

                triangles.Add(blIdx);
                triangles.Add(brIdx);
                triangles.Add(trIdx);
                triangles.Add(blIdx);
                triangles.Add(trIdx);
                triangles.Add(tlIdx);
            }
        }
    }

    /// <summary>
    /// Row k holds k + 1 vertices, running from the point k/segmentCount along lb→rb to the point
    /// k/segmentCount along lb→lt, which gives 6 vertices and 4 triangles for segmentCount 2.
    /// toRightIdxs collects each row's first vertex and toTopIdxs each row's last, so both lists
    /// start at lb.
    /// </summary>
    private void CreateTriangleMesh(
        Vector2 lb,
        Vector2 rb,
        Vector2 lt,
        out List<int> toRightIdxs,
        out List<int> toTopIdxs)
    {
        toRightIdxs = new List<int>();
        toTopIdxs = new List<int>();

        var startIdx = vertices.Count;

        for (int topVertexIdx = 0; topVertexIdx <= segmentCount; topVertexIdx++)
        {
            var start = lb + (rb - lb) * topVertexIdx / segmentCount;
            var end = lb + (lt - lb) * topVertexIdx / segmentCount;

            for (int diagVertexIdx = 0; diagVertexIdx <= topVertexIdx; diagVertexIdx++)
            {
                if (diagVertexIdx == 0) toRightIdxs.Add(vertices.Count);
                if (diagVertexIdx == topVertexIdx) toTopIdxs.Add(vertices.Count);

                // Row 0 is the single lb vertex, added directly because the general formula would
                // divide by topVertexIdx = 0.
                if (topVertexIdx == 0){ 
                    AddVert(lb);
                } else {
                    var vert = start + (end - start) * diagVertexIdx / topVertexIdx;
                    AddVert(vert);    
                }
            }
        }

        var baseIdx = startIdx;
        // Row k starts k(k+1)/2 after startIdx, so baseIdx + topPolyIdx + 1 is the same column in
        // the next row. baseIdx visits each vertex of rows 0 to segmentCount − 1 once, and with
        // segmentCount 2 this yields (0,1,2), (1,3,4), (1,4,2) and (2,4,5) after startIdx.
        for (int topPolyIdx = 0; topPolyIdx < segmentCount; topPolyIdx++)
        {
            for (int rightPolyIdx = 0; rightPolyIdx <= topPolyIdx; rightPolyIdx++)
            {
                triangles.Add(baseIdx);
                triangles.Add(baseIdx + topPolyIdx + 1);
                triangles.Add(baseIdx + topPolyIdx + 2);

                // The last cell of each row has only the first triangle.
                if (rightPolyIdx != topPolyIdx)
                {
                    triangles.Add(baseIdx);
                    triangles.Add(baseIdx + topPolyIdx + 2);
                    triangles.Add(baseIdx + 1);
                }

                baseIdx++;
            }
        }
    }

    /// <summary>
    /// Adds a grid between two rows of points: row r lies r/segmentCount of the way from each
    /// bottom point to the top point at the same index, so top needs at least bottom.Count points.
    /// The out lists return row 0, the last row, column 0 and the last column, each in the order it
    /// was added.
    /// </summary>
    private void CreateMeshBetween(
        List<Vector2> bottom,
        List<Vector2> top,
        bool triangleOrderFlip,
        out List<int> bottomIdxs,
        out List<int> topIdxs,
        out List<int> leftIdxs,
        out List<int> rightIdxs)
    {
        bottomIdxs = new List<int>();
        topIdxs = new List<int>();
        leftIdxs = new List<int>();
        rightIdxs = new List<int>();

        var startIdx = vertices.Count;

        for (int polyHeightIndex = 0; polyHeightIndex <= segmentCount; polyHeightIndex++)
        {
            for (int polyWidthIndex = 0; polyWidthIndex < bottom.Count; polyWidthIndex++)
            {
                if (polyHeightIndex == 0) bottomIdxs.Add(vertices.Count);
                if (polyHeightIndex == segmentCount) topIdxs.Add(vertices.Count);
                if (polyWidthIndex == 0) leftIdxs.Add(vertices.Count);
                if (polyWidthIndex == bottom.Count - 1) rightIdxs.Add(vertices.Count);

                var pos = bottom[polyWidthIndex] + (top[polyWidthIndex] - bottom[polyWidthIndex]) * polyHeightIndex / segmentCount;

                AddVert(pos);
            }
        }

        // Both branches give each cell the same winding. triangleOrderFlip only picks the
        // diagonal: lower-right to upper-left when set, lower-left to upper-right otherwise.
        for (int polyHeightIndex = 0; polyHeightIndex < segmentCount; polyHeightIndex++)
        {
            for (int polyWidthIndex = 0; polyWidthIndex < bottom.Count - 1; polyWidthIndex++)
            {
                var bl = startIdx + polyWidthIndex;

                if (triangleOrderFlip)
                {
                    triangles.Add(bl + polyHeightIndex * bottom.Count);
                    triangles.Add(bl + polyHeightIndex * bottom.Count + 1);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count);
                    triangles.Add(bl + polyHeightIndex * bottom.Count + 1);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count + 1);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count);
                }
                else
                {
                    triangles.Add(bl + polyHeightIndex * bottom.Count);
                    triangles.Add(bl + polyHeightIndex * bottom.Count + 1);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count + 1);
                    triangles.Add(bl + polyHeightIndex * bottom.Count);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count + 1);
                    triangles.Add(bl + (polyHeightIndex + 1) * bottom.Count);
                }
            }
        }
    }

    /// <summary>
    /// Triangulates between two rows of existing vertex indices without adding vertices. top[0] and
    /// the last top index are never used: each end is closed by one triangle, and the loop fills
    /// the quads in between. With 5 indices per row this gives (b0,b1,t1), quads for columns 1–2
    /// and 2–3, and (b3,b4,t3).
    /// </summary>
    private void CreateMeshBetween(List<int> bottom, List<int> top, bool triangleOrderFlip)
    {
        triangles.Add(bottom[0]);
        triangles.Add(bottom[1]);
        triangles.Add(top[1]);

        for (int i = 1; i < top.Count - 2; i++)
        {
            // This uses the same diagonal choice as the grid version: bottom[i + 1] to top[i] when
            // set, bottom[i] to top[i + 1] otherwise.
            if (triangleOrderFlip)
            {
                triangles.Add(bottom[i]);
                triangles.Add(bottom[i + 1]);
                triangles.Add(top[i]);
                triangles.Add(bottom[i + 1]);
                triangles.Add(top[i + 1]);
                triangles.Add(top[i]);
            }
            else
            {
                triangles.Add(bottom[i]);
                triangles.Add(bottom[i + 1]);
                triangles.Add(top[i + 1]);
                triangles.Add(bottom[i]);
                triangles.Add(top[i + 1]);
                triangles.Add(top[i]);
            }
        }

        triangles.Add(bottom[bottom.Count - 2]);
        triangles.Add(bottom[bottom.Count - 1]);
        triangles.Add(top[top.Count - 2]);
    }

    /// <summary>
    /// Canvas pixels have their origin at the top left with y pointing down, while vertices are
    /// centered on the canvas with y up and v = 1 at the top. On a 512 × 512 canvas, (0, 0) becomes
    /// vertex (−256, 256) with uv (0, 1), and (512, 512) becomes (256, −256) with uv (1, 0).
    /// </summary>
    private void AddVert(Vector2 texturePosition)
    {
        vertices.Add(new Vector3(texturePosition.x - w2, h - texturePosition.y - h2, 0));
        uv.Add(new Vector2(texturePosition.x / w, 1 - texturePosition.y / h));
    }

    private static bool DoesLineIntersect(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1)
    {
        // parameterize the equation of the 2 lines
        // https://en.wikipedia.org/wiki/Line%E2%80%93line_intersection

        var px = p1.x - p0.x;
        // The strict comparisons below mean segments that only touch at an end point do not count.
        // Parallel segments make the shared denominator zero, so t and u are infinite or NaN,
        // every comparison fails, and they count as not crossing.
        var py = p1.y - p0.y;
        var qx = q1.x - q0.x;
        var qy = q1.y - q0.y;

        var t = (-py * (p0.x - q0.x) + px * (p0.y - q0.y)) / (-qx * py + px * qy);
        var u = (qx * (p0.y - q0.y) - qy * (p0.x - q0.x)) / (-qx * py + px * qy);

        // if the intersection is between segments then the parameter should be between 0 and 1.
        return t > 0 && t < 1 && u > 0 && u < 1;
    }

    /// <summary>
    /// Keeps the outline's x values and moves every point to the roof height.
    /// </summary>
    private List<Vector2> GetAreaMakeupRoof(List<Vector2> source)
    {
        var result = new List<Vector2>();
        for (int i = 0; i < source.Count; i++)
            result.Add(new Vector2(source[i].x, roofPosY));
        return result;
    }

    /// <summary>
    /// Offsets each point by length along its normal, then removes crossings. When the following
    /// offset segments, each running from a source point to its offset point, cross the one at
    /// topIdx, that whole run collapses to its average offset point. Later passes see the points
    /// already averaged.
    /// </summary>
    private List<Vector2> GetBeveled(List<Vector2> source, List<Vector2> normal, float length, bool toCCW)
    {
        var result = new List<Vector2>();

        for (int i = 0; i < source.Count; i++)
            result.Add(source[i] + normal[i] * length);

        for (int topIdx = 0; topIdx < source.Count - 1; topIdx++)
        {
            var p0 = source[topIdx];
            var p1 = result[topIdx];

            int bottomIdx = topIdx + 1;
            for (; bottomIdx < source.Count; bottomIdx++)
            {
                var q0 = source[bottomIdx];
                var q1 = result[bottomIdx];

                // On the first segment that does not cross, step back so bottomIdx is the last one
                // that did; if the very next one fails, bottomIdx returns to topIdx and nothing is
                // merged.
                if (!DoesLineIntersect(p0, p1, q0, q1))
                {
                    bottomIdx--;
                    break;
                }
            }

            // If every later segment crossed, the loop ran one past the end.
            if (bottomIdx >= source.Count)
                bottomIdx = source.Count - 1;

            // Example: segments 3 and 4 cross segment 2 but 5 does not, so points 2 to 4 all take
            // the mean of their three offset points.
            if (bottomIdx > topIdx)
            {
                var avg = Vector2.zero;
                for (int p = topIdx; p <= bottomIdx; p++)
                    avg += result[p];
                avg /= (bottomIdx - topIdx + 1);
                for (int p = topIdx; p <= bottomIdx; p++)
                    result[p] = avg;
            }
        }

        return result;
    }

    /// <summary>
    /// Offsets the first or last point of source by length along a single normal.
    /// </summary>
    private Vector2 GetExtendedPosition(List<Vector2> source, Vector2 normal, float length, bool isStartingPoint)
    {
        var basePosition = source[isStartingPoint ? 0 : source.Count - 1];
        return basePosition + normal * length;
    }

    private void WeldByWeldMap()
    {
    }

    private void WeldByWeldMapActual()
    {
        for (int i = 0; i < triangles.Count; i++)
        {
            var t = triangles[i];
            if (weldMap.ContainsKey(t))
                triangles[i] = weldMap[t];
        }

        var markAsRemoveIdxs = new List<int>();
        foreach (var p in weldMap)
        {
            if (p.Key == p.Value) continue;
            markAsRemoveIdxs.Add(p.Key);
        }
        markAsRemoveIdxs.Sort((a, b) => b - a);

        for (int i = 0; i < markAsRemoveIdxs.Count; i++)
        {
            var idx = markAsRemoveIdxs[i];
            RemoveVert(idx);
        }
    }

    private void RemoveVert(int vertexIdx)
    {
        vertices.RemoveAt(vertexIdx);
        uv.RemoveAt(vertexIdx);

        for (int i = 0; i < triangles.Count; i++)
            if (triangles[i] > vertexIdx)
                triangles[i] -= 1;
    }
}
