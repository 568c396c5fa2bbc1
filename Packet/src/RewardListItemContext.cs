/*
 * Shows a reward item icon in a list, with optional markers for already received and new costume.
 * Assigning data stores it and then assigns reward. The reward setter draws the icon, records this
 * row's transform in the data and refreshes the markers. Setting reward on its own reuses the
 * flags from the last data assigned.
 */
using UnityEngine;

public class RewardListItemContext : ListItemContext
{
    [SerializeField]
    protected UIItemIconBase _itemIconBase;
    [SerializeField]
    protected GameObject _areaAlreadyGet;
    [SerializeField]
    protected GameObject _newCostumeObj;

    public class DataPrototype
    {
        public CReward reward;
        public bool alreadyBonusApplied;
        public RewardFromType? fromType;
        public bool alreadyGet;
        public bool newMarkerEnable;

        /// <summary>
        /// The reward setter fills this with the row's transform, so code holding the data object
        /// can locate the row.
        /// </summary>
        public Transform rewardTransform;

        public DataPrototype(CReward reward, bool alreadyBonusApplied, RewardFromType? fromType, bool alreadyGet = false, bool newMarkerEnable = false)
        {
            this.reward = reward;
            this.alreadyBonusApplied = alreadyBonusApplied;
            this.fromType = fromType;
            this.alreadyGet = alreadyGet;
            this.newMarkerEnable = newMarkerEnable;
        }
    }

    private DataPrototype _data;
    public DataPrototype data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            // This must come after storing _data, because the reward setter reads the bonus and
            // source flags from _data.
            reward = _data.reward;
        }
    }

    CReward _reward;
    public CReward reward
    {
        get
        {
            return _reward;
        }
        set
        {
            _reward = value;
            // _data is dereferenced here, so data must be assigned before reward is set directly.
            _itemIconBase.Set(_reward, null, _data.alreadyBonusApplied, _data.fromType);
            _data.rewardTransform = this.transform;
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        if (_areaAlreadyGet != null)
        {
            _areaAlreadyGet.SetActive(data.alreadyGet);
        }

        if (_newCostumeObj != null)
        {
            // The new marker shows only when it is enabled, the reward is a costume and the player
            // does not own that costume yet. Both marker objects are optional.
            _newCostumeObj.SetActive(data.newMarkerEnable && reward.type == RewardType.costume && !GameData.Items.HaveItemByItemId(reward.GetCostumeId()));
        }
    }

    protected virtual void OnCostumeRender()
    {
        
    }

    protected virtual void OnOtherItemRender()
    {
        
    }
}
