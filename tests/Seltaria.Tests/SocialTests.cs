using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// J27 pictorial studio, J28 appraisal, J32 Kakao share, J33 friend roulette.
	public class SocialTests
	{
		// J27: a photo slot is made the profile's representative one from its select panel, which then closes
		[Fact]
		public void PhotoSlotIsMadeRepresentative()
		{
			Game.Enter();
			var slot = new PictorialMyItemContext.Data(1, false, new Texture2D(8, 8), false, "http://127.0.0.1/pictorial/1.jpg");
			UI.Appear<PictorialSelectPanel>(p => p.Init(slot));
			PictorialSelectPanel panel = Game.Appeared<PictorialSelectPanel>();
			Assert.True(Game.Field<Button>(panel, "_setRepresentButton").interactable);
			panel.OnClickSetRepresentPictorial();
			Assert.True(Game.RunUntil(() => GameData.RepresentPictorialIdx == 1 && Game.Top<PictorialSelectPanel>() == null, 10), "not made representative");
		}

		// J27: the main menu's studio lists one slot a storage place of the player's membership
		[Fact]
		public void StudioListsItsSlots()
		{
			Game.MainMenu().OnClickCF();
			PictorialMainPanel studio = Game.Appeared<PictorialMainPanel>(20f);
			Assert.True(Game.RunUntil(() => studio.GetComponentsInChildren<PictorialMyItemContext>().Length == GameData.PictorialStorageCnt, 10), "slots not listed");
		}

		// J28: an appraisal done takes the appraisal's energy cost and gives the definition's appraisal reward
		[Fact]
		public void AppraisalTakesItsEnergyCost()
		{
			Game.Enter();
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			int money = GameData.Account.money;
			Packet.PictorialAppraisalDone.ReceiveData appraised = null;
			new Packet.PictorialAppraisalDone(new System.Collections.Generic.List<PictorialBaseInfo>(), new System.Collections.Generic.List<bool>(), false).Send(r => appraised = r);
			Assert.True(Game.RunUntil(() => appraised != null, 10), "no answer");
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostPictorialAppraisal, GameData.Account.energy.value);
			// the reward applied as the rank panel shows it
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(appraised.rewards, RewardFromType.PictorialHistory));
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + Def.pictorialDefinition.rewards["appraisal"].Single().GetPureAmount(), 10), "reward not applied");
			// the appraisal is kept in the history
			bool done = false;
			new Packet.PictorialAppraisedHistoryGet().Send(r => done = true);
			Assert.True(Game.RunUntil(() => done, 10), "no history");
			Assert.Equal(GameData.Account.id, GameData.PictorialAppraisedHistory.Single().assessor);
		}

		// J28: the history lists the appraisal kept as a row; its show opens the rank panel, which tells a player in no
		// family to join one for the boast
		[Fact]
		public void AppraisalHistoryRowShowsItsRanking()
		{
			Game.Enter();
			bool done = false;
			new Packet.PictorialAppraisalDone(new System.Collections.Generic.List<PictorialBaseInfo>(), new System.Collections.Generic.List<bool>(), false).Send(r => done = true);
			Assert.True(Game.RunUntil(() => done, 10), "no answer");
			UI.Appear<PictorialAppraisalHistoryPanel>();	// PictorialMainPanel.OnClickAppraisalHistory
			PictorialAppraisalHistoryPanel history = Game.Appeared<PictorialAppraisalHistoryPanel>();
			Assert.True(Game.RunUntil(() => history.GetComponentsInChildren<PictorialAppraisalListItemContext>().Length == 1, 10), "no history row");
			history.GetComponentInChildren<PictorialAppraisalListItemContext>().OnClickShow();
			Assert.True(Game.Field<GameObject>(Game.Appeared<PictorialAppraisalRankPanel>(), "_boastBtn_needJoinFamily").activeSelf);
		}

		// J27: a photo taken takes the definition's tickets, is kept in its slot and served at the url given
		[Fact]
		public void PhotoTakenIsKeptAndServed()
		{
			Game.Enter();
			int tickets = GameData.Account.ptTicket;
			byte[] jpg = { 0xFF, 0xD8, 0xFF, 0xD9 };
			Packet.PictorialSend.ReceiveData sent = null;
			new Packet.PictorialSend(2, System.Convert.ToBase64String(jpg), 0).Send(r => sent = r);
			Assert.True(Game.RunUntil(() => sent != null, 10), "photo not sent");
			Assert.Equal(tickets - Def.pictorialDefinition.ptTicketCountForTakeShoot, GameData.Account.ptTicket);
			Assert.Equal(jpg, new System.Net.Http.HttpClient().GetByteArrayAsync(sent.ptUrl).Result);
			Packet.PictorialMyListGet.ReceiveData mine = null;
			new Packet.PictorialMyListGet().Send(r => mine = r);
			Assert.True(Game.RunUntil(() => mine != null, 10), "no list");
			Assert.Equal(sent.ptUrl, mine.pictorialUrls.Single(u => u.Key == 2).Value);
		}

		// J32: a share to a friend gives the day's share reward and counts against the daily quota; the same friend again
		// within the definition's wait is refused
		[Fact]
		public void KakaoShareIsRewardedAndWaitsForTheSameFriend()
		{
			Game.Enter();
			Packet.KakaoShareRewardGet.ReceiveData shared = null;
			new Packet.KakaoShareRewardGet(CKakaoSendQuota.KakaoMsgType.Msg, SNSShareDialog.ShareReason.Pictorial, "88000002").Send(r => shared = r);
			Assert.True(Game.RunUntil(() => shared != null, 10), "not shared");
			Assert.Equal(Def.rewardDefinition.getCurrentRewardByKakaoShare().reward.param, shared.reward.param);
			Assert.Equal(1, GameData.Account.kakaoShareCntInfo.Value.GetCurrentValue());
			Assert.True(GameData.KakaoSendQuota.IsAlreadySended(CKakaoSendQuota.KakaoMsgType.Msg, "88000002"));

			ErrorCode refused = ErrorCode.None;
			new Packet.KakaoShareRewardGet(CKakaoSendQuota.KakaoMsgType.Msg, SNSShareDialog.ShareReason.Pictorial, "88000002").Send(r => { }, (ec, em) => { refused = ec; return true; });
			Assert.True(Game.RunUntil(() => refused != ErrorCode.None, 10), "same friend not refused");
		}

		// J33: the day's roulette pack is received once: the roulettes are counted and a second try is refused
		[Fact]
		public void DailyRoulettePackIsReceivedOnce()
		{
			Game.Enter();
			UI.Appear<RouletteGetPanel>();
			RouletteGetPanel panel = Game.Appeared<RouletteGetPanel>();
			Assert.True(Game.Field<Button>(panel, "_btnRecvRoulette").interactable);
			panel.OnClickRouletteGet();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.Equal(1, GameData.Account.rouletteInfo.roulettes["bronze"]);
			Assert.False(Game.Field<Button>(panel, "_btnRecvRoulette").interactable);

			int sent = Game.server.HttpReceived("/api/FriendRouletteGet");
			panel.OnClickRouletteGet();
			Game.Appeared<MessageBoxPanel>();
			Assert.Equal(sent, Game.server.HttpReceived("/api/FriendRouletteGet"));

			// the roulette sent to a friend, who can be sent another only after the day's start
			bool presented = false;
			new Packet.FriendRoulettePresent("bronze", "local:friend").Send(r => presented = true);
			Assert.True(Game.RunUntil(() => presented, 10), "not sent");
			Assert.Equal(0, GameData.Account.rouletteInfo.roulettes["bronze"]);
			Assert.False(GameData.Account.rouletteInfo.IsFriendRouletteSendable("local:friend"));
		}
	}
}
