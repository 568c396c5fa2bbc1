/*
 * Gives the family representative a member list built and sorted the same way as
 * FamilyDetailPanel's, with rows bound to a management item context. Authority-change
 * notifications update row ranks and close the panel once the current account is no longer
 * representative. Leave notifications remove the row and renumber the rest, and row clicks open a
 * friend status dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class FamilyManagePanel : ModalPanel
{
    [SerializeField]
    ListItemSource items;

    protected override void Awake()
    {
        base.Awake();
        items.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            // Rows must be FamilyMemberListItemForManageContext, but they carry the same
            // DataPrototype as the detail panel's list.
            FamilyMemberListItemForManageContext context = gameObject as FamilyMemberListItemForManageContext;
            context.data = dataObject as FamilyMemberListItemContext.DataPrototype;
            context.OnClickHandler = OnClickFamilyMember;
        };
    }

    public void Init(CFamily family, Dictionary<string, CFamilyMember> memberMap)
    {
        var sortList = new List<FamilyMemberListItemContext.DataPrototype>();
        for (var i = 0; i < family.members.Count; ++i)
        {
            // Skips members without an entry in memberMap and sorts by level, highest first; each
            // row's index is its sorted position, not its family position.
            if (memberMap.ContainsKey(family.members[i].aId))
            {
                sortList.Add(new FamilyMemberListItemContext.DataPrototype(memberMap[family.members[i].aId], family.GetAccRueBoxAddByAccountId(family.members[i].aId), i));
            }
        }
        sortList.Sort(new FamilyDetailPanel.FamilyMemberListCompare());

        items.Clear();
        for (var i = 0; i < sortList.Count; ++i)
        {
            items.Add(new FamilyMemberListItemContext.DataPrototype(sortList[i].member, sortList[i].contribution, i));
        }
    }

    //!権限変更したら表示更新
    public void OnReiceveChangeAuthMemberNoti(string changedMemberId, CFamily.FamilyAuthType auth)
    {
        for (var i = 0; i < items.Count; ++i)
        {
            // A promotion to representative first demotes the current holder to elder, and then
            // the named member takes the new rank.
            var itemData = items[i] as FamilyMemberListItemContext.DataPrototype;
            //代表が指名されたら変わる前の代表は幹部に
            if (auth == CFamily.FamilyAuthType.representative && itemData.member.authType == CFamily.FamilyAuthType.representative)
            {
                itemData.member.authType = CFamily.FamilyAuthType.elder;
                items[i] = new FamilyMemberListItemContext.DataPrototype(itemData.member, itemData.contribution, itemData.index);
            }
            if (itemData.member.id == changedMemberId)
            {
                itemData.member.authType = auth;
                items[i] = new FamilyMemberListItemContext.DataPrototype(itemData.member, itemData.contribution, itemData.index);
            }
        }

        // Checked after the rows are updated, so a representative who hands over the role sees the
        // panel close.
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) != CFamily.FamilyAuthType.representative)
        {
            UI.Disappear(this);
        }
    }

    public void OnReiceveLeaveMemberNoti(string leaveMemberId)
    {
        for (var i = 0; i < items.Count; ++i)
        {
            var itemData = items[i] as FamilyMemberListItemContext.DataPrototype;
            // Removes the first row with this id, then the loop below renumbers the others from 0
            // to n-1.
            if (itemData.member.id == leaveMemberId)
            {
                items.RemoveAt(i);
                break;
            }
        }
        //!Indexふりなおし
        for (var i = 0; i < items.Count; ++i)
        {
            var itemData = items[i] as FamilyMemberListItemContext.DataPrototype;
            items[i] = new FamilyMemberListItemContext.DataPrototype(itemData.member, itemData.contribution, i);
        }
    }

    void OnClickFamilyMember(CFamilyMember member)
    {
        // Fetches the friend record asynchronously; the dialog opens only inside the lookup's
        // callback.
        GameData.GetFriendById(member.id, (f) =>
        {
            UI.Appear<FriendStatusDialog>((p) =>
            {
                p.Init(f);
            });
        });

    }
}
