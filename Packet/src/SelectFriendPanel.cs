/*
 * Modal list of the player's followings from which one friend is picked. Tapping a row stores that
 * friend in selectedFriend and closes the panel.
 */
using System;
using UnityEngine;

public class SelectFriendPanel : ModalPanel
{
    [SerializeField]
    protected ListItemSource items;
    public CFriend selectedFriend;

    /// <summary>
    /// Every assignment, whatever its value, clears the list and re-adds all of GameData.Followings
    /// in their stored order.
    /// </summary>
    public Gender? targetGender
    {
        set
        {
            items.Clear();
            for (int i = 0; i < GameData.Followings.Count; i++)
            {
                items.Add(GameData.Followings[i]);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        items.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
        {
            GiftSendFriendListItemContext giftSendFriendListItemContext = gameObject as GiftSendFriendListItemContext;
            giftSendFriendListItemContext.friend = (dataObject as CFriend);
            // Routes each row's tap to OnSelectedFriend.
            giftSendFriendListItemContext.OnClickHandler = new Action<CFriend>(OnSelectedFriend);
        };
    }

    private void OnSelectedFriend(CFriend friend)
    {
        this.selectedFriend = friend;
        UI.Disappear(this);
    }
}
