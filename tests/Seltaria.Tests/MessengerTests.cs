using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// J29: the messenger (a talk with a friend, message rewards, block/unblock); J51: the Seltaria gift box in the admin talk.
	public class MessengerTests : IDisposable
	{
		public void Dispose()
		{
			TcpServer.Disconnect();
		}

		// the blank messenger prefab shaped as the real one is authored: the talk hidden until a talk is opened
		internal static void ShapeMessengerPrefab()
		{
			Resources.Load<GameObject>("Prefab/UIPanel/MessengerPanel").GetComponent<MessengerPanel>()._messengerTalk.gameObject.SetActive(false);
		}

		// a list's item as its grid would show it (the blank prefab has no grid): a blank item bound by the list's binder
		static TItem Shown<TItem>(ListItemSource list, int index) where TItem : ListItemContext
		{
			TItem item = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/UIListItem/" + typeof(TItem).Name)).GetComponent<TItem>();
			list.Binder(index, item, list[index]);
			return item;
		}

		// J29: from the status bar's messenger button a talk with a friend is opened; the player's message is sent,
		// the friend's pushed message is shown, its reward taken, and the friend blocked then unblocked from the settings
		[Fact]
		public void TalkWithAFriendSendsReceivesRewardsAndBlocks()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			var friend = new CFriend { id = "local:" + Guid.NewGuid().ToString("N"), name = "Bo" };
			GameData.Followings.Add(friend);
			ShapeMessengerPrefab();

			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			int gets = Game.server.HttpReceived("/api/MessengerGetMsg");
			messenger.InitChatRoom(friend);
			MessengerTalkPanel talk = messenger._messengerTalk;
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/MessengerGetMsg") == gets + 1 && talk.gameObject.activeSelf, 10), "talk not opened");
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");

			int sent = Game.server.HttpReceived("/api/MessengerSendMsg");
			Game.Field<SolnetiaInputField>(talk, "_solnetiaInput").text = " Hello Bo ";
			talk.OnSubmitTalk();
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/MessengerSendMsg") == sent + 1, 10), "message not sent");
			var mine = (CMessengerTalkElem)talks[talks.Count - 1];
			Assert.Equal("Hello Bo", mine.msg);
			Assert.True(mine.IsMe());

			Game.server.TcpPush("SMessengerMsgReach", new JObject
			{
				["sender"] = friend.id,
				["talkElem"] = new JObject
				{
					["speaker"] = friend.id, ["msg"] = "A gift for you", ["time"] = Util.GetCurrentJavascriptTimestamp(),
					["rewardInfo"] = new JObject { ["id"] = "mr1", ["reward"] = new JObject { ["type"] = "money", ["param"] = new JArray(250) } },
				},
			});
			Assert.True(Game.RunUntil(() => ((CMessengerTalkElem)talks[talks.Count - 1]).rewardInfo != null, 10), "friend's message not shown");
			var gift = (CMessengerTalkElem)talks[talks.Count - 1];
			Assert.Equal("A gift for you", gift.msg);
			Assert.Equal(0, MessengerManager.GetNewMsgCntByFriendId(friend.id));

			int money = GameData.Account.money;
			Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.onClick.Invoke();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(gift.rewardInfo.isReceived);
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 250, 10), "reward not applied");
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/MessengerSendMsg") == sent + 2, 10), "no thanks sent");
			// the message's reward is claimed once
			ErrorCode again = ErrorCode.None;
			new Packet.MessengerRewardGet("mr1", gift.rewardInfo).Send(r => { }, (ec, em) => { again = ec; return true; });
			Assert.True(Game.RunUntil(() => again == ErrorCode.RewardNotExist, 10), "claimed twice");

			talk.OnClickBlock();
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => messenger._messengerTab.gameObject.activeSelf && !talk.gameObject.activeSelf, 10), "talk not closed on block");

			UI.Appear<SettingsDialog>();
			Game.Appeared<SettingsDialog>().OnClickViewBlockList();
			var blocked = Game.Field<ListItemSource>(Game.Appeared<BlockMsgListDialog>(), "items");
			Assert.Equal(friend.id, ((BlockMsgUserListItemContext.DataPrototype)blocked[blocked.Count - 1]).friend.id);
			int count = blocked.Count;
			Shown<BlockMsgUserListItemContext>(blocked, count - 1).OnClickUnblock();
			Assert.True(Game.RunUntil(() => blocked.Count == count - 1, 10), "not unblocked");
			new Packet.MessengerBlockListGet().Send(d => count = d.blockList.Count(f => f.id == friend.id));
			Assert.True(Game.RunUntil(() => count == 0, 10), "still blocked on the server");
		}

		// J51: the gifts waiting in the SDK, got as the login screen gets them, are shown in the admin's talk with their rewards
		[Fact]
		public void SdkGiftsAreShownInTheAdminTalk()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			AsyncRequest<bool> refresh = CSeltariaGiftInventory.RefreshSeltariaGifts();
			Assert.True(Game.RunUntil(() => refresh.isDone, 10), "gifts not got");
			Assert.True(refresh.asset);
			ShapeMessengerPrefab();

			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			messenger._messengerTab.OnClickMaster();
			MessengerTalkPanel talk = messenger._messengerTalk;
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");
			Assert.True(Game.RunUntil(() => talks.Count > 0, 10), "admin talk empty");
			Assert.True(talk.isMessengerMasterMode);
			var gift = (CMessengerTalkElem)talks[talks.Count - 1];
			Assert.Equal("Welcome to Seltaria!", gift.msg);
			Assert.Equal(5001, gift.rewardInfo.seltariaId);
			Assert.Equal(RewardType.gem, gift.rewardInfo.reward.type);
			Assert.True(gift.IsRewardReceivable());
			// claimed, the gift gives its own reward
			CReward got = null;
			new Packet.MessengerRewardGet(gift.rewardInfo.GetIdForReceiveReward(), gift.rewardInfo).Send(r => got = r.reward);
			Assert.True(Game.RunUntil(() => got != null, 10), "gift not claimed");
			Assert.Equal(gift.rewardInfo.reward.param, got.param);
		}
	}
}
