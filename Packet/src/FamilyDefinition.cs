/*
 * Holds family settings such as member, name and box limits, costs and rewards. CFamilyST supplies
 * region names, choosing the list by build type.
 */
using UnityEngine;
using System.Collections.Generic;

// postfix 는 st key.

// 가족또는 회식 시 경험할 수 있는 보상.
public class FamilyBoxReward {
    public CReward reward;
    public int rank;
}

public class CFamilyDefinition {
    public int maxMemberCnt;
    public int familyNameLengthLimit;
    public int maxBoxCnt;

    public int boxRewardGetHour;

    public Dictionary<string, PricePrototype> cost;
    public Dictionary<string, string> symbols;
    public Dictionary<BoastType, CReward> boastReward;
    public Dictionary<BoastType, CReward> celebrateReward;
    public List<FamilyBoxReward> fBoxReward;
}

public class CFamilyST {
    public List<string> regions;
    public List<string> countries;

    public List<string> GetRegionsByBuildType() {
        // Build type 0 uses regions; every other build type uses countries.
        return (int)MainScene.buildType == 0 ? regions : countries;
    }
}
