using System.Collections.Generic;

// postfix 는 st key.
public class ItemPrototype {
    public ItemType type;
    public List<string> param;
    public string itemIcon;
    public int maxCount;
    public int sellPrice;
}

/// <summary>
/// Reward entry used in CouponBookPrototype.chance. No sum or range is enforced on prob here.
/// </summary>
public class ProbRewardPrototype : RewardPrototype {
    public int prob;
}

public class CouponBookPrototype {
    public string productType;
    public List<ProbRewardPrototype> chance;
}

public class CItemDefinition {
    public Dictionary<string, ItemPrototype> itemList;
    public Map<CouponBookPrototype> couponBook;

    /* 레벨 계산시 필요. 인덱스가 레벨. 레벨 다른 데이타가 서로 성격이 매우 달라 굳이 모듈화 하지 않는
        것이 유연하다고 판단. 직접 연산 할 것임.
    */
    public List<int> levToExp;
}

public class RewardPrototype {
    public ItemType typeId;
    public string id;
    public int qty;
}
