/*
 * Modal dialog that offers rewards for the player's survey rank and claims the one tapped. Init
 * fills the list from that rank's reward table, and each item's click goes to OnClickReward, which
 * closes the dialog, sends the claim and shows the granted reward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnqueteRewardDialog : ModalPanel
{
    [SerializeField] private ListItemSource _items;
    [SerializeField] private Text _rankText;

    protected override void Awake()
    {
        base.Awake();

        // Each bound item gets its data and the shared click handler.
        _items.Binder = (index, gameObject, dataObject) => {
            var listItem = (gameObject as EnqueteRewardListItemContext);
            listItem.data = dataObject as EnqueteRewardListItemContext.DataPrototype;
            listItem.onClickHandler = OnClickReward;
        };
    }
    public override bool OnHardwareBack(System.Action action = null)
    {
        return true;
    }
    public override bool IsLogicalSubPanel()
    {
        return true;
    }
    public void Init(int rank)
    {
        // The reward table is indexed from zero, so rank 1 reads entry 0; two random rewards from
        // it are offered.
        var rewards = Def.enqueteDefinition.reward[rank - 1].rewards;
        List<CReward> validRewards = rewards.GetRandom<CReward>(2);

        _items.Clear();
        for (int i = 0; i < validRewards.Count; ++i)
        {
            _items.Add(new EnqueteRewardListItemContext.DataPrototype(validRewards[i].type));
        }

        _rankText.text = string.Format(ST.Get("formatContestRankText"), rank);
    }
    void OnClickReward(RewardType type)
    {
        UI.Disappear(this);
        PhoneInterface.analyzerProvider.Enquete(GA.EnqueteAction.Reward);

        new Packet.EnqueteRewardGet(type).Send(data =>
        {
            // Clearing the selected survey once the server responds stops
            // EnqueteResultPanel.UpdateNpcInfo from opening this dialog again.
            GameData.Account.selectedEnqueteDT = System.DateTime.MinValue;
            GameData.Account.selectedEnqueteIdx = -1;
            UI.Appear<SimpleRewardGetPanel>(p => p.Init(new List<CReward>() { data.reward }, RewardFromType.Enquete, true));
        }, null);

    }

}
