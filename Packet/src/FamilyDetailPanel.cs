/*
 * Shows one family's details and its member list, sorted by level, and lets the player join,
 * leave, manage the family or review join requests. Init must run before any click handler,
 * because the handlers read the family and member map that it stores. Join and leave send a
 * packet, keep input blocked until the reply arrives, close the panel and, on a completed join or
 * a leave, invoke the stored change callback. The two notification methods edit the bound list
 * rows in place, and the symbol texture is released once the closing animation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FamilyDetailPanel : ModalPanel
{
    [SerializeField]
    Text _labelName;
    [SerializeField]
    Text _labelMemberCnt;
    [SerializeField]
    Text _labelType;
    [SerializeField]
    Text _labelRegion;
    [SerializeField]
    RawImage _symbol;
    [SerializeField]
    ListItemSource items;
    [SerializeField]
    GameObject _join;
    [SerializeField]
    GameObject _notJoin;
    CFamily family;
    Dictionary<string, CFamilyMember> memberMap;
    public System.Action onChangeStateHandler;

    protected override void Awake()
    {
        base.Awake();
        // Each bound row receives its data object and forwards row clicks to OnClickFamilyMember.
        items.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            FamilyMemberListItemContext context = gameObject as FamilyMemberListItemContext;
            context.data = dataObject as FamilyMemberListItemContext.DataPrototype;
            context.OnClickHandler = OnClickFamilyMember;
        };
    }

    //!基準となるパネルだったら
    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        // The texture is dropped only after the disappear animation ends, so the symbol stays
        // visible while the panel closes.
        Dispose();
    }

    public void Init(CFamily family, Dictionary<string, CFamilyMember> memberMap, Action onChangeStateHandler)
    {
        this.family = family;
        this.memberMap = memberMap;
        this.onChangeStateHandler = onChangeStateHandler;
        _labelName.text = string.Format(ST.Get("familyInfoTitleFormat"), family.name);
        // The label shows the full member list size against the defined maximum, for example
        // "12/30".
        _labelMemberCnt.text = string.Format("{0}/{1}", family.members.Count, Def.familyDefinition.maxMemberCnt);
        _labelType.text = family.p ? ST.Get("public") : ST.Get("private");
        _labelRegion.text = Def.familyST.GetRegionsByBuildType()[family.regionIdx];
        _symbol.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, family.selectedSymbolName + ".png");
        var sortList = new List<FamilyMemberListItemContext.DataPrototype>();
        // Only members found in memberMap get a row, so the list can have fewer rows than the
        // count label shows.
        for (var i = 0; i < family.members.Count; ++i)
        {
            if (memberMap.ContainsKey(family.members[i].aId))
            {
                sortList.Add(new FamilyMemberListItemContext.DataPrototype(memberMap[family.members[i].aId], family.GetAccRueBoxAddByAccountId(family.members[i].aId), i));
            }
        }
        // Sorts by level, highest first; List.Sort is not stable, so members with equal levels may
        // end up in any order.
        sortList.Sort(new FamilyMemberListCompare());
        items.Clear();
        // Rows are rebuilt so that each index is the sorted position rather than the member's
        // position in family.members.
        for (var i = 0; i < sortList.Count; ++i)
        {
            items.Add(new FamilyMemberListItemContext.DataPrototype(sortList[i].member, sortList[i].contribution, i));
        }

        // Exactly one of the two button groups is active, depending on whether the player already
        // belongs to a family.
        _join.SetActive(!FamilyManager.IsJoinFamily());
        _notJoin.SetActive(FamilyManager.IsJoinFamily());
    }

    public class FamilyMemberListCompare : IComparer<FamilyMemberListItemContext.DataPrototype>
    {
        /// <summary>
        /// Returning -1 when x has the higher level puts higher levels first; for example, levels
        /// 5, 12 and 8 sort as 12, 8, 5.
        /// </summary>
        public int Compare(FamilyMemberListItemContext.DataPrototype x, FamilyMemberListItemContext.DataPrototype y)
        {
            if (x.member.lev > y.member.lev)
            {
                return -1;
            }
            if (x.member.lev < y.member.lev)
            {
                return 1;
            }
            return 0;
        }
    }

    //!参加
    public void OnClickJoin()
    {
        UI.BlockInput();
        // A true join reply means the player is in the family at once, so the full family info is
        // fetched and stored before the panel closes; otherwise the request is only pending and a
        // confirmation message is shown.
        new Packet.FamilyJoin(family._id).Send((r) =>
        {
            if(r.join)
            {
                new Packet.FamilyInfoGet(family._id).Send((rr) =>
                {
                    GameData.Account.fId = rr.family._id;
                    FamilyManager.SetMyFamilyInfo(rr.family, rr.memberMap);
                    UI.UnblockInput();
                    UI.Disappear(this);
                    onChangeStateHandler.CallIfNotNull();
                });

            }
            else
            {
                UI.ShowMessageBoxST("FamilyJoinRequestComplete");
                UI.UnblockInput();
                UI.Disappear(this);
            }
        });
    }

    //!脱退
    public void OnClickLeave()
    {
        // A representative may leave only as the sole member, after confirming the removal
        // message; with other members present, the leave is refused.
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) == CFamily.FamilyAuthType.representative)
        {
            if (family.memberCnt == 1)
            {
                UI.ShowMessageBoxST("FamilyRemoveConfirm", SendLeavePacket, true);
            }
            else
            {
                UI.ShowMessageBoxST("CanNotLeaveFamilyRepresent");
            }
        }
        else
        {
            UI.ShowMessageBoxST("FamilyLeaveConfirm", SendLeavePacket, true);
        }
    }

    void SendLeavePacket()
    {
        UI.BlockInput();
        new Packet.FamilyLeave().Send((d) =>
        {
            // After the reply, the player's own entry is removed from the cached family, and
            // memberCnt is reset to match the shortened list.
            GameData.Account.fId = null;
            FamilyManager.LeaveFamily();
            for (var i = 0; i < family.members.Count; ++i)
            {
                if (family.members[i].aId == GameData.Account.id)
                {
                    family.members.RemoveAt(i);
                    break;
                }
            }
            family.memberCnt = family.members.Count;
            UI.UnblockInput();
            UI.Disappear(this);
            onChangeStateHandler.CallIfNotNull();
        });
    }

    //!ファミリー管理
    public void OnClickManage()
    {
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) == CFamily.FamilyAuthType.representative)
        {
            UI.Appear<FamilyManagePanel>((p) => p.Init(family, memberMap));
        }
        else
        {
            UI.ShowMessageBoxST("NotPermissionForFamilyMamage");
        }
    }

    //!参加許可をする
    public void OnClickJoinAcept()
    {
        // Any role other than member may open the join request list, which is fetched from the
        // server before the panel appears.
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) != CFamily.FamilyAuthType.member)
        {
            new Packet.FamilyJoinRequestListGet(family._id).Send((d) =>
            {
                UI.Appear<FamilyJoinAceptPanel>((p) => p.Init(d.rList));
            });
        }
        else
        {
            UI.ShowMessageBoxST("NotPermissionForFamilyJoinAcept");
        }
    }

    public void OnReiceveChangeAuthMemberNoti(string changedMemberId, CFamily.FamilyAuthType auth)
    {
        // Appointing a new representative demotes the current one to elder in the same pass. If
        // the appointee is already the representative, the first check demotes them and the second
        // check sets them back. Each changed row is replaced with a new data object that keeps its
        // index.
        for(var i = 0 ; i < items.Count;++i)
        {
            var itemData = items[i] as FamilyMemberListItemContext.DataPrototype;
            //代表が指名されたら変わる前の代表は幹部に
            if(auth == CFamily.FamilyAuthType.representative && itemData.member.authType == CFamily.FamilyAuthType.representative)
            {
                itemData.member.authType = CFamily.FamilyAuthType.elder;
                items[i] = new FamilyMemberListItemContext.DataPrototype(itemData.member, itemData.contribution, itemData.index);
            }
            if(itemData.member.id == changedMemberId)
            {
                itemData.member.authType = auth;
                items[i] = new FamilyMemberListItemContext.DataPrototype(itemData.member, itemData.contribution, itemData.index);
            }
        }
    }

    public void OnReiceveLeaveMemberNoti(string leaveMemberId)
    {
        // Removes only the first row with a matching id and does nothing if none matches.
        for (var i = 0; i < items.Count; ++i)
        {
            var itemData = items[i] as FamilyMemberListItemContext.DataPrototype;
            if(itemData.member.id == leaveMemberId)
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

    void Dispose()
    {
        // Only clears the reference held by the RawImage; the cached asset itself is not unloaded
        // here.
        if (_symbol.texture != null)
        {
            _symbol.texture = null;
        }
    }

    void OnClickFamilyMember(CFamilyMember member)
    {
        // Looks up the friend data by member id, then opens the status dialog with that result.
        GameData.GetFriendById(member.id, (f) =>
        {
            UI.Appear<FriendStatusDialog>((p) =>
            {
                p.Init(f);
            });
        });
    }

}
