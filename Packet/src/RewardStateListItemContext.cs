/*
 * A row whose reward state switches between a receivable marker and an already-received marker.
 * Its click invokes onClick only while the state is receivable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RewardStateListItemContext : ListItemContext
{
    public enum state
    {
        recievable,
        alreadyGet,
        none
    }

    [SerializeField]
    protected GameObject _recievableObj;
    [SerializeField]
    protected GameObject _alreadyGetObj;

    /// <summary>
    /// Starts as none, but neither marker object is updated until rewardState is set.
    /// </summary>
    state _rewardState = state.none;
    public state rewardState
    {
        get
        {
            return _rewardState;
        }
        set
        {
            _rewardState = value;
            _recievableObj.SetActive(rewardState == state.recievable);
            _alreadyGetObj.SetActive(rewardState == state.alreadyGet);
        }
    }

    public Action onClick;

    public void OnClick()
    {
        if (rewardState == state.recievable)
        {
            onClick.CallIfNotNull();
        }
    }
}
