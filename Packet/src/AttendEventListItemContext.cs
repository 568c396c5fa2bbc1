/*
 * A cell for one slot of an attendance event. Assigning a DataPrototype copies its index, stores
 * this cell's transform back into the data and redraws the slot from the event's attend reward
 * table at that index. Received state comes from attendEventInfo.cnt and the highlighted slot from
 * curIndex. A bonus version of the reward is shown once the player holds enough brand-new items.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

#pragma warning disable 0414 // private field assigned but not used.

public class AttendEventListItemContext : ListItemContext
{
    public class DataPrototype
    {
        public int index;
        public string eventId;
        public int curIndex;
        public CEventInfo.EventAttendInfo attendEventInfo;

        /// <summary>
        /// Filled in by UpdateUI with the transform of the cell currently showing this data.
        /// </summary>
        public Transform myTransform;

        public DataPrototype(int index, string eventId, int curIndex, CEventInfo.EventAttendInfo attendEventInfo)
        {
            this.index = index;
            this.eventId = eventId;
            this.curIndex = curIndex;
            this.attendEventInfo = attendEventInfo;
        }
    }


    [SerializeField] UIItemIconBase _iconBase;
    [SerializeField] GameObject _alreadyGet;
    [SerializeField] Image _markCurrent;

    [SerializeField] GameObject _areaBonus;
    [SerializeField] Text _textBonus;

    [SerializeField] Button _receiveBtn;

    int index;
    DataPrototype _data;
    public DataPrototype data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            // Copied before UpdateUI because the table lookup and the attended and current checks
            // all read index.
            index = _data.index;

            UpdateUI();
        }
    }

    void UpdateUI()
    {
        data.myTransform = transform;

        var curEventId = _data.eventId;

        var _rewardDef = Def.eventDefinition.attendReward[curEventId];

        // eventId must be a key of attendReward, and index must lie inside that reward's table.
        CEventDefinition.AttendRewardPrototype.AttendRewardTableElem _rewardElem = _rewardDef.table[index];

        CEventInfo.EventAttendInfo eventAttendInfo = data.attendEventInfo;

        // Slots below cnt count as received: with cnt 3, slots 0–2 show the already-got mark.
        bool attended = index < eventAttendInfo.cnt;
        _alreadyGet.SetActive(attended);

        int newItemCnt = GameData.BrandNewItemCnt;
        int needItemCnt = _rewardElem.haveNewItem;

        // The bonus applies only when the slot needs new items and BrandNewItemCnt reaches that
        // need. For example, need 5 and have 6 shows a clone built with the bonus rate cast to
        // int.
        if(needItemCnt > 0 && newItemCnt >= needItemCnt)
        {
            _areaBonus.SetActive(true);

            _textBonus.text = string.Format(ST.Get("attendRewardBonusText"), _rewardElem.haveNewItem, _rewardElem.haveNewItemBonusRate);
            var reward = _rewardElem.GetCloneWithBonusApplied((int)_rewardElem.haveNewItemBonusRate);
            _iconBase.Set(reward, null, false, RewardFromType.Event);
        }
        else
        {
            _areaBonus.SetActive(false);
            _iconBase.Set(_rewardElem, null, false, RewardFromType.Event);
        }

        var isCurrentReward = index == data.curIndex;
        _markCurrent.gameObject.SetActive(isCurrentReward);

        // Enables the button only on the current slot when it is not yet received. This sets
        // Behaviour.enabled, not interactable.
        _receiveBtn.enabled = !attended && isCurrentReward;
	

    }

    public Action onClickSlot;
    public void OnClickSlot()
    {
        onClickSlot.CallIfNotNull();
    }
}
