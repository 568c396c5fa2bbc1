/*
 * Claims the reward attached to a messenger talk item for a MessengerTalkPanel. Roulette rewards
 * open the panel's roulette dialog and finish in its callback, and other rewards are requested
 * from the server. Both paths mark the item through panel.OnReceiveMessengerReward, drop its entry
 * from GameData.RemainMessengerRewards and, outside master mode, send a thank-you message.
 */
using UnityEngine;
using System.Collections.Generic;

public class NormalMessengerTalkProcessor : IMessengerTalkProcessor
{
	private MessengerTalkPanel panel;

    public NormalMessengerTalkProcessor(MessengerTalkPanel panel)
	{
		this.panel = panel;
	}

	#region TalkPhaseChanger

	void IMessengerTalkProcessor.OnReceiveReward(MessengerTalkListItemContext talkContext)
	{
        // Outside master mode the sender must still be a friend before any reward is opened.
        if (!panel.isMessengerMasterMode && !GameData.IsFriend(talkContext.friend.id))
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("CantRecvRouletteDueToNotFriend");
            return;
        }

		if (talkContext.talkElem.rewardInfo == null)
		{
            UI.ShowMessageBoxST("InvalidMessengerReward");
            return;
		}

		if (talkContext.talkElem.rewardInfo.reward.type == RewardType.roulette)
		{
			var rewardUid = talkContext.talkElem.rewardInfo.reward.GetRouletteId();
            var rewards = Def.rouletteDefinition.roulettes[rewardUid].rewards;
			// The roulette needs nothing from the server here; the completion lambda also clears
			// the FriendRouletteRemain notification keyed by speaker and reward id.
			panel.dialogState = 2;
            panel._dialogRoulettePanel.gameObject.SetActive(true);
			panel._dialogRoulettePanel.Init(
				panel,
				talkContext.talkElem.rewardInfo.id,
				rewardUid,
				rewards,
				(reward) =>
				{
					NotiQueue.Instance.RemoveNoti(NotiType.FriendRouletteRemain, new List<string> { talkContext.talkElem.speaker, talkContext.talkElem.rewardInfo.id }, showOtherNoti: true);
					panel.OnReceiveMessengerReward(talkContext, reward, false);
					RemoveMessengerRewardNoti(talkContext.talkElem);

                    if (!panel.isMessengerMasterMode)
                    {
                        panel.SendThxMsg(reward);
                    }
				},
				false,
				panel.friend.name);
		}
		else
        {
            // The request uses GetIdForReceiveReward, while the pending-reward set is keyed by
            // GetIdForNoti.
            new Packet.MessengerRewardGet(talkContext.talkElem.rewardInfo.GetIdForReceiveReward(), talkContext.talkElem.rewardInfo).Send(r =>
			{
                panel.OnReceiveMessengerReward(talkContext, r.reward, true);
                RemoveMessengerRewardNoti(talkContext.talkElem);

                if (!panel.isMessengerMasterMode)
                {
                    panel.SendThxMsg(r.reward);
                }
            }, (errorCode, errorBody) =>
			{
                // 이미 받은 보상에 대한 GET 시도
                if (errorCode == ErrorCode.RewardNotExist)
                {
                    UI.ShowMessageBoxST("MessengerRewardNotExist");
                    panel.OnReceiveMessengerReward(talkContext, null, false);
                    RemoveMessengerRewardNoti(talkContext.talkElem);
                    // Only RewardNotExist returns true, after the item is marked with a null
                    // reward and its pending entry is removed; every other error code returns
                    // false.
                    return true;
                }

				return false;
            });
		}
    }

	private void RemoveMessengerRewardNoti(CMessengerTalkElem elem)
	{
        // Items without reward info leave the pending set unchanged.
        if (elem.rewardInfo != null)
        {
            GameData.RemainMessengerRewards.Remove(elem.rewardInfo.GetIdForNoti());
        }
    }
	#endregion
}
