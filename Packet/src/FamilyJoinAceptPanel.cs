/*
 * Lists pending join requests, one row per CFriend given to Init, and removes a row when it
 * reports an approval or rejection through the OnRemoveList callback it receives.
 */
using System.Collections.Generic;
using UnityEngine;

public class FamilyJoinAceptPanel : ModalPanel
{
    [SerializeField]
    ListItemSource items;

    protected override void Awake()
    {
        base.Awake();
        items.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            FamilyJoinRequestListItemContext context = gameObject as FamilyJoinRequestListItemContext;
            context.data = dataObject as FamilyJoinRequestListItemContext.DataPrototype;
        };
    }

    public void Init(List<CFriend> rList)
    {
        items.Clear();
        for (var i = 0; i < rList.Count; i++)
        {
            items.Add(new FamilyJoinRequestListItemContext.DataPrototype(rList[i], OnRemoveList));
        }
    }

    //参加承認・参加拒否したらListから削除
    void OnRemoveList(string accountId)
    {
        // Only the first row with a matching id is removed; the loop stops right after that, so
        // the cached size never runs past the shortened list.
        for (int i = 0, size = (items.Count); i < size; i++)
        {
            var item = items[i] as FamilyJoinRequestListItemContext.DataPrototype;
            if (item.member.id == accountId)
            {
                items.RemoveAt(i);
                break;
            }
        }
    }
}
