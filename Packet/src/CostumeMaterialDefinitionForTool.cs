using System.Collections.Generic;
using UnityEngine;
// 툴에서 사용할 material 등록 정보
// 의상 등록시 material 정보를 넣기 위해 material 코드가 필요
public class CostumeMaterialDefinitionForTool
{
    /// <summary>
    /// Maps a group key to its material keys; ST maps keys to display names.
    /// </summary>
    public Map<List<string>> common; // 종류1, 종류2, ...

    // 각각 어떤 이름인지 정의.
    public StringMap ST;

    private static CostumeMaterialDefinitionForTool _instance;
    public static CostumeMaterialDefinitionForTool Instance
    {
        get { return _instance; }
    }
    public string GetST(string key)
    {
        return ST.Get(key);
    }
}
