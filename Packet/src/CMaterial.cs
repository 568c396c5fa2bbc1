// materialId, cnt
public class CMaterial
{
    public string id;
    public string characterId;
    public string materialId;
    public int cnt;
    
    /// <summary>
    /// With no source type the raw count is returned; otherwise CReward adjusts the material amount
    /// for that source.
    /// </summary>
    public int GetDisplayAmount(RewardFromType? fromType = null)
    {
        if (!fromType.HasValue)
            return cnt;
        
        int mat = cnt;
        return CReward.GetFeverAppliedDisplayAmount(RewardType.material, mat, fromType.Value);
    }
}
