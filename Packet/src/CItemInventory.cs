/*
 * Holds items as a list where Add merges a repeated itemId into the existing entry instead of
 * appending it. Alongside it, newCostumeIds tracks costumes not yet seen and is saved through
 * UserPrefs on every change. OnItemInvectoryChanged tells listeners about adds, replacements and
 * removals.
 */
using System;
using System.Collections.Generic;

public class CItemInventory : List<CItem>
{
    public Action OnItemInvectoryChanged;
    private List<string> newCostumeIds = new List<string>();

    /// <summary>
    /// AddRange runs with brand-new checks off, so loading server items records nothing as new; the
    /// saved new-costume list is read afterwards.
    /// </summary>
    public void Initialize(List<CItem> items)
    {
        Clear();
        AddRange(items, false);
        newCostumeIds = UserPrefs.GetNewCostumeIds(null);
    }
    
    /// <summary>
    /// A missing itemId is appended, an expired one is swapped for the incoming item, and a live
    /// one just gains the incoming count. The item counts as newly obtained when it was missing,
    /// expired or held at count 0. If it is also not a design, the brand-new counter is told, and
    /// when asked its itemId joins newCostumeIds.
    /// </summary>
    public void Add(CItem item, bool addNewCostumeId = true, bool checkBrandnew = true, bool propagateEvent = true)
    {
        CItem invenItem = GetItemByItemId(item.itemId, true);
        bool getItem = false;
        if (invenItem == null)
        {
            getItem = true;
            base.Add(item);
        }
        else if (invenItem.IsExpired())
        {
            Replace(item);
            getItem = true;
        }
        else
        { // 같은 아이템을 획득했을 때 갯수만 추가한다.
            if (invenItem.cnt == 0)
                getItem = true;
            invenItem.cnt += item.cnt;
        }

        if (!item.IsDesign() && getItem && checkBrandnew)
        {
            GameData.BrandnewCntManager.OnAddItem(item);

            if (addNewCostumeId)
            {
                newCostumeIds.Add(item.itemId);
                UserPrefs.SetNewCostumeIds(newCostumeIds, null);
            }
        }

        if (propagateEvent)
            OnItemInvectoryChanged.CallIfNotNull();
    }

    public void AddNewCostumeIdForOtherGender(string itemId)
    {
        UserPrefs.AddNewCostumeIdsForOtherGender(itemId);
    }

    /// <summary>
    /// Each Add raises the change event, and one more fires after the batch.
    /// </summary>
    public void AddRange(List<CItem> items, bool isGetItem = true)
    {
        if (items.IsNullOrEmpty())
            return;

        for (int i = 0; i < items.Count; i++)
        {
            Add(items[i], isGetItem, false, true);
        }

        OnItemInvectoryChanged.CallIfNotNull();
    }

    //만료되지 않은 보유아이템중 해당 아이디가 있는지 체크
    public bool HaveItemByItemId(string itemId, bool includeExpired = false)
    {
        foreach (var item in this) // 기한 지난 의상 체크
        {
            if (item.itemId == itemId && !item.IsDesign())
                if (includeExpired || !item.IsExpired())
                    return true;
        }

        return false;
    }

    /// <summary>
    /// Swaps in the first entry with the same itemId; nothing changes when none matches.
    /// </summary>
    public void Replace(CItem item)
    {
        for (int i = 0; i < Count; i++)
        {
            if (this[i].itemId == item.itemId)
            {
                this[i] = item;
                OnItemInvectoryChanged.CallIfNotNull();
                return;
            }
        }
    }

    //만료되지 않은 보유아이템중 해당 아이디가 있는지 체크하고 아이템을 반환한다.
    public CItem GetItemById(string id)
    {
        for (int i = 0; i < Count; ++i)
        {
            if (this[i].id == id && !this[i].IsExpired())
                return this[i];
        }

        return null;
    }

    //만료되지 않은 보유아이템 중 해당 아이디가 있는지 체크하고 아이템을 반환한다.
    public CItem GetItemByItemId(string itemId, bool includeExpired = false)
    {
        for (int i = 0; i < Count; ++i)
        {
            if (this[i].itemId == itemId)
                if (includeExpired || !this[i].IsExpired())
                    return this[i];
        }

        return null;
    }

    public int GetItemCnt(string itemId)
    {
        CItem item = GetItemByItemId(itemId);
        return item == null ? 0 : item.cnt;
    }

    public void RemoveItem(string itemId)
    {
        // Expired entries are found too, so an expired item can still be removed.
        CItem item = GetItemByItemId(itemId, true);
        if (item != null)
        {
            Remove(item);
            OnItemInvectoryChanged.CallIfNotNull();
        }
    }

    // 유니크 보유 고유 의상 갯수
    public int GetAllUniqueItemCnt()
    {
        // Counts owned, unexpired entries, skipping designs.
        int cnt = 0;
        for (int i = 0; i < Count; i++)
        {
            if (this[i].IsDesign())
                continue;
            if (this[i].IsExpired())
                continue;
            ++cnt;
        }

        return cnt;
    }

    public int GetUniqueItemCntByCategory(string category)
    {
        int cnt = 0;
        for (int i = 0; i < Count; i++)
        {
            if (this[i].IsDesign())
                continue;
            if (this[i].IsExpired())
                continue;
            // Items whose prototype is missing are not counted in any category.
            CostumePrototype cost = this[i].GetCostumePrototype();
            if (cost != null && category == cost.type)
                ++cnt;
        }

        return cnt;
    }

    public bool IsNewCostumeId(string costumeId)
    {
        return newCostumeIds.Contains(costumeId);
    }

    public void RemoveNewCostumeId(string costumeId)
    {
        newCostumeIds.Remove(costumeId);
        // Each change is written back to UserPrefs at once.
        UserPrefs.SetNewCostumeIds(newCostumeIds, null);
    }
}
