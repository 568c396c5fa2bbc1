/*
 * Maps experience to a level through levTable: level i covers levTable[i] up to, but not
 * including, levTable[i+1], and experience below levTable[0] gives -1.
 */
using System.Collections.Generic;

public class CExpDefinition
{
    public List<int> levTable;
    public int expPerUpgradeSupport;

    public int GetLevByExp(int exp)
    {
        for (int i=0; i<levTable.Count; ++i)
        {
            if (exp < levTable[i])
            {
                return i - 1;
            }
        }

        return levTable.Count - 1;
    }

    public int GetMaxExpByLev(int lev)
    {
        return levTable[lev + 1]; // 다음 레벨의 minexp가 해당 레벨의 max
    }

    public int GetMinExpByLev(int lev)
    {
        return levTable[lev];
    }
}
