/*
 * A friend row for choosing roulette recipients. Assigning Data sets the base friend and the
 * selection marker. If the friend cannot be sent to yet, it starts a countdown to the next send
 * time, and the countdown hides itself when it ends. Clicks report the friend's id through
 * onClickAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RouletteSendFriendListItemContext : MessengerFriendListItemContextBase
{
    [SerializeField]
    private Image _selectedMarker;
    [SerializeField]
    private RemainTimeCounter _remainTime;

    private DataPrototype _data;
    private bool _selected;

    public DataPrototype Data
    {
        get { return _data; }
        set
        {
            _data = value;
            friend = _data.friend;
            Selected = _data.selected;
            if (GameData.Account.rouletteInfo.IsFriendRouletteSendable(friend.id))
            {
                SetRemainTimeActive(false);
            }
            else
            {
                SetRemainTimeActive(true);
                // The first callback writes the formatted remaining span into the given text. The
                // second hides the countdown container.
                _remainTime.Init(GameData.Account.rouletteInfo.GetFriendRouletteSendTime(friend.id),
                    (span, t) => { t.text = ST.GetFormattedRemainTimeNumber(span); },
                    t => { SetRemainTimeActive(false); },
                    true);
            }
        }
    }

    private void SetRemainTimeActive(bool isActive)
    {
        // The visible container sits three levels above the counter, so the prefab must keep that
        // depth.
        _remainTime.transform.parent.parent.parent.gameObject.SetActive(isActive);
    }

    public bool Selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            _selectedMarker.gameObject.SetActive(_selected);
        }
    }

    public struct DataPrototype
    {
        public CFriend friend;
        public bool selected;
    }

    public Action<string> onClickAction;

    public override void onClick()
    {
        onClickAction.CallIfNotNull(_friend.id);
    }
}
