/*
 * A row describing one audition reward tier. Assigning data builds the rank label from the tier's
 * condition and the reward label from its first reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class AuditionRewardInfoListItemContext : ListItemContext
{
    [SerializeField]
    private Text _labelRank;

    [SerializeField]
    private Text _labelRewardCnt;

    private DataPrototype _data;
    public DataPrototype data
    {
        get { return _data; }
        set
        {
            _data = value;
            // Percent conditions format param into the percent key. Otherwise param 1 gets the
            // unit_rank suffix and any other value gets unit_rank_until.
            if (data.rewardInfo.condition.type == RewardAuditionCoditionType.percent)
            {
                _labelRank.text = string.Format(ST.Get("auditionRewardInfoRankFormat_Pct"), data.rewardInfo.condition.param);
            }
            else
            {
                if (data.rewardInfo.condition.param == 1)
                {
                    _labelRank.text = data.rewardInfo.condition.param.ToString() + ST.Get("unit_rank");
                }
                else
                {
                    _labelRank.text = data.rewardInfo.condition.param.ToString() + ST.Get("unit_rank_until");
                }
            }

            // Only rewards[0] is shown, so each tier needs at least one reward. The type name is
            // passed through ST.Get as a key.
            _labelRewardCnt.text = string.Format("{0} {1}", ST.Get(data.rewardInfo.rewards[0].type.ToString()), data.rewardInfo.rewards[0].GetDisplayAmount(false, RewardFromType.AuditionRecord));
        }
    }

    public class DataPrototype
    {
        public RewardAuditionRankInfoPrototype rewardInfo;

        public DataPrototype(RewardAuditionRankInfoPrototype rewardInfo)
        {
            this.rewardInfo = rewardInfo;
        }
    }
}
