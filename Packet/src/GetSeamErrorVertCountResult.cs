/// <summary>
/// Holds counts of seam-error vertices and normals; HasError is true when either count is positive.
/// </summary>
public struct GetSeamErrorVertCountResult
{
    public int verts, normals;

    public GetSeamErrorVertCountResult(int verts, int normals)
    {
        this.verts = verts;
        this.normals = normals;
    }
    public bool HasError()
    {
        return verts > 0 || normals > 0;
    }
}
