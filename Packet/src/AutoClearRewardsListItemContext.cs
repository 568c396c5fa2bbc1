/*
 * A list row that shows one numbered batch of auto-clear rewards, fills a nested reward list, and
 * on first display fades in and grants those rewards with effects. Setting data rebuilds the title
 * and child items, and the binder set in Awake hands each child its entry. The isNew flag on the
 * shared DataPrototype is cleared after the first run, so a later set with the same object skips
 * the fade and grant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;

public class AutoClearRewardsListItemContext : ListItemContext
{
    public class DataPrototype
    {
        public int index;
        public List<CReward> rewards;
        public bool isNew; //애니메이션 효과용 falg.

        public DataPrototype(int index, List<CReward> rewards)
        {
            this.index = index;
            this.rewards = rewards;
            isNew = true;
        }
    }

    [SerializeField] Text _labelTitle;
    [SerializeField] ListItemSource items;

    private DataPrototype _data;

    protected override void Awake()
    {
        base.Awake();

        // Called by items for each child; it expects RewardListItemContext children and the
        // DataPrototype entries built in the data setter.
        items.Binder = (int index, ListItemContext gameObject, object dataObject) =>
        {
            RewardListItemContext context = gameObject as RewardListItemContext;
            context.data = dataObject as RewardListItemContext.DataPrototype;

        };
    }

    public DataPrototype data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;

            // index is zero-based, so index 0 is shown as 1.
            _labelTitle.text = string.Format(ST.Get("titleAutoClearRewardListItemFormat"), data.index + 1);

            items.Clear();
            foreach (var reward in data.rewards)
            {
                items.Add(new RewardListItemContext.DataPrototype(reward, false, RewardFromType.Single));
            }

            if (data.isNew)
            {
                StartCoroutine(_PlayGetRewardAnim());
                data.isNew = false;
            }
        }
    }

    /// <summary>
    /// Waits for a 0.25-second alpha ramp from 0 to 1, then grants the rewards and plays a
    /// per-child effect.
    /// </summary>
    IEnumerator _PlayGetRewardAnim()
    {
        yield return Util.RollUp(this, 0.25f, 0, 1, v =>
        {
            GetComponent<CanvasGroup>().alpha = v;
        });

        ApplyRewards(data.rewards);

        // Child i matches items[i] because the setter added entries in reward order; exp is
        // skipped here because ApplyRewards animates it.
        for (int i = 0; i < items.Count; ++i)
        {
            var reward = items[i] as RewardListItemContext.DataPrototype;

            if (reward.reward.type == RewardType.exp)
                continue;

            UI.instance.effectCanvas.StartAnimation(reward.reward, items.transform.GetChild(i).gameObject);
        }

        yield return 0;
    }

    private void ApplyRewards(List<CReward> rewards)
    {
        for(int i = 0; i< rewards.Count; ++i)
        {
            CReward reward = rewards[i];

            //보상중에 경험치 코스튬이 있는지 체크.
            //없으면 첫 획득이 보상을 받도록함.
            if(reward.type == RewardType.exp || (reward.type == RewardType.costume && reward.item != null && !GameData.Items.HaveItemByItemId(reward.item.itemId)))
            {
                int exp = 0;
                if(reward.type == RewardType.exp)
                {
                    exp = reward.GetAmount();
                }
                else
                {
                    exp = reward.item.initialGetExp;
                }

                // Filled before the exp animation ends, so its callback shows any level-up dialog
                // only after the effect.
                List<CAccount.ShowLevelupDlgInfo> levelUpdlgInfos = new List<CAccount.ShowLevelupDlgInfo>();
                if (exp > 0)
                {
                    //exp 이펙트 처리.
                    CAccount.ShowLevelupDlgInfo levelUpdlgInfo = GameData.Account.AddExpWithNoEvent(exp, GetUseType.FirstCostumeGet);
                    if (levelUpdlgInfo.needShow)
                    {
                        levelUpdlgInfos.Add(levelUpdlgInfo);
                    }

                    UI.instance.effectCanvas.StartAnimation(RewardType.exp, exp, items.transform.GetChild(i).gameObject, true, () =>
                    {
                        foreach (var elem in levelUpdlgInfos)
                        {
                            UI.Appear<LevelupDialog>((p) =>
                            {
                                p.Init(elem.prevLev, elem.curLev);
                            });
                        }
                    });
                }
            }

            // Exp was already added above without events, so only other types are applied here.
            if (reward.type != RewardType.exp)
                CReward.ApplyReward(reward, RewardFromType.Single);
        }
    }
}
