/*
 * Adds a per-inventory instance id, owner, count and optional expiry to the costume data it
 * inherits, and exposes the item to stock lists through explicit StockListItemAdapter members.
 */
using System;

public class CItem : CCostumeItem, StockListItemAdapter
{
    public string id; // 가방 안의 의상별 Id 입니다.
    public string characterId;
    public int cnt;
    public DateTime? expireAt;
    public int initialGetExp = 0; // 보유시 경험치 몹에 흡수된 경험치

    public CItem()
    {
        // for LitJson
    }

    /// <summary>
    /// Only stock-listed items qualify; the time the item was obtained is read from the object-id
    /// timestamp in id, and the badge lasts brandnewItemPeriodDay days after it.
    /// </summary>
    public bool IsBrandnewItem()
    {
        bool haveStock = Def.stockDefinition_c.sStockList.ContainsKey(this.itemId);
        if (!haveStock)
            return false;
        
        if (id.StartsWith("dummy")) // 결제코인으로 상점에서 구매한 stock item은 "brand new" badge를 안띄우는 기획이어서 삽입
            return false;
        
        DateTime beginTime = Util.GetDateFromObjectId(this.id);
        DateTime endTime = beginTime.AddDays(Def.generalDefinition.brandnewItemPeriodDay);
        return (Util.SyncUtcNow < endTime);
    }

    public bool IsExpired()
    {
        if (expireAt.IsNull())
            return false;
        if (expireAt == null)
            return false;
        if (Util.SyncUtcNow > expireAt)
            return true;
        return false;
    }
    
    /// <summary>
    /// A zero count marks a design entry, which the inventory leaves out of ownership checks and
    /// unique counts.
    /// </summary>
    public bool IsDesign()
    {
        return cnt == 0;
    }

    string StockListItemAdapter.GetStockId()
    {
        return itemId;
    }

    bool StockListItemAdapter.IsExpired()
    {
        return IsExpired();
    }

    /// <summary>
    /// Costumes missing from the definitions count as matching.
    /// </summary>
    bool StockListItemAdapter.IsSameGender()
    {
        if (!Def.costumeDefinition.costumes.ContainsKey(itemId))
            return true;
        var costume = Def.costumeDefinition.costumes[itemId];
        return GameData.Character.gender == costume.gender;
    }
}
