/*
 * Lists blocked messenger users and lets each one be unblocked. Init adds one row per CFriend. A
 * row's click calls OnUnblock with that row's account id, which sends an unblock request. When the
 * request calls back, OnRemoveList drops the matching row from the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlockMsgListDialog : ModalPanel
{
    [SerializeField]
    private ListItemSource items;
    protected override void Awake()
    {
        base.Awake();
        items.Binder = (index, gameObject, dataObject) =>
        {
            var blockMsgUserListItemContext = gameObject as BlockMsgUserListItemContext;
            blockMsgUserListItemContext.Data = dataObject as BlockMsgUserListItemContext.DataPrototype;
            // Every row gets the same handler, so the account id argument is what tells OnUnblock
            // which user to unblock.
            blockMsgUserListItemContext.onClickAction = OnUnblock;
        };

    }

    public void Init(List<CFriend> list)
    {
        items.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            items.Add(new BlockMsgUserListItemContext.DataPrototype
            {
                friend = list[i]
            });
        }
    }
    private void OnUnblock(string accountId)
    {
        // The row is removed only inside the response callback. Until the server answers, the user
        // stays in the list.
        new Packet.MessengerUnblockUser(accountId).Send((data) =>
        {
            OnRemoveList(accountId);
        }, null);
    }

    private void OnRemoveList(string accountId)
    {
        // This is a linear search by friend id. The break after the first match removes at most
        // one row and stops before the shifted indices matter.
        for (int i = 0; i < items.Count; i++)
        {
            BlockMsgUserListItemContext.DataPrototype dataPrototype = items[i] as BlockMsgUserListItemContext.DataPrototype;
            if(dataPrototype.friend.id == accountId)
            {
                items.RemoveAt(i);
                break;
            }
        }
    }
}
