/*
 * Lists the current family's members in a modal panel, ordered by box contribution with the
 * highest first. Init runs on every appear: it collects the members FamilyManager can resolve,
 * sorts them with FamilyMemberListCompare, and re-adds them with their sorted position as the
 * index. The binder set in Awake passes each data object to its row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FamilyBoxContributionListPanel : ModalPanel
{
    public class FamilyMemberListCompare : IComparer<FamilyMemberListItemContext.DataPrototype>
    {
        /// <summary>
        /// Reads each member's count from boxAddMap, using 0 for a missing id, and returns -1 when
        /// x is larger so that larger counts sort first; for x=5 and y=2 it returns -1. Sorting
        /// uses this map, while the rows show GetAccRueBoxAddByAccountId, and List.Sort may leave
        /// ties in any order.
        /// </summary>
        public int Compare(FamilyMemberListItemContext.DataPrototype x, FamilyMemberListItemContext.DataPrototype y)
        {
            int xValue = 0;
            int yValue = 0;

            if (FamilyManager.GetFamily().boxAddMap.ContainsKey(x.member.id))
            {
                xValue = FamilyManager.GetFamily().boxAddMap[x.member.id];
            }

            if (FamilyManager.GetFamily().boxAddMap.ContainsKey(y.member.id))
            {
                yValue = FamilyManager.GetFamily().boxAddMap[y.member.id];
            }

            if(xValue > yValue)
            {
                return -1;
            }
            else if(xValue < yValue)
            {
                return 1;
            }

            return 0;
        }
    }

    [SerializeField]
    private ListItemSource items;

    protected override void Awake()
    {
        base.Awake();
        items.Binder = (index, gameObject, dataObject) =>
        {
            var lic = gameObject as FamilyMemberListItemContext;
            lic.data = dataObject as FamilyMemberListItemContext.DataPrototype;
        };
    }
    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        Init();
    }

    public void Init()
    {
        CFamily currentFamily = FamilyManager.GetFamily();
        List<FamilyMemberListItemContext.DataPrototype> members = new List<FamilyMemberListItemContext.DataPrototype>();

        for (int i = 0; i < currentFamily.members.Count; i++)
        {
            // Members FamilyManager cannot find are skipped, so the list can be shorter than
            // currentFamily.members.
            CFamilyMember member = FamilyManager.GetFamilyMemberById(currentFamily.members[i].aId);
            if (member != null)
                members.Add(new FamilyMemberListItemContext.DataPrototype(member, currentFamily.GetAccRueBoxAddByAccountId(currentFamily.members[i].aId), i));
        }

        members.Sort(new FamilyMemberListCompare());

        items.Clear();
        for (int i = 0; i < members.Count; i++)
        {
            // Rows are rebuilt so that each index is the sorted rank, not the original member
            // position.
            items.Add(new FamilyMemberListItemContext.DataPrototype(members[i].member, members[i].contribution, i));
        }
    }
}
