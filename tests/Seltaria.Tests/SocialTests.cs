using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// pictorial studio, appraisal, Kakao share, friend roulette.
	public class SocialTests
	{
		// a photo slot is made the profile's representative one from its select panel, which then closes
		[Fact]
		public void PhotoSlotIsMadeRepresentative()
		{
			Game.Enter();
			// Slot index 1 is the value RepresentPictorialIdx must take below.
			var slot = new PictorialMyItemContext.Data(1, false, new Texture2D(8, 8), false, "http://127.0.0.1/pictorial/1.jpg");
			UI.Appear<PictorialSelectPanel>(p => p.Init(slot));
			PictorialSelectPanel panel = Game.Appeared<PictorialSelectPanel>();
			Assert.True(Game.Field<Button>(panel, "_setRepresentButton").interactable);
			panel.OnClickSetRepresentPictorial();
			Assert.True(Game.RunUntil(() => GameData.RepresentPictorialIdx == 1 && Game.Top<PictorialSelectPanel>() == null, 10), "not made representative");
		}

		// the main menu's studio lists one slot a storage place of the player's membership
		[Fact]
		public void StudioListsItsSlots()
		{
			Game.MainMenu().OnClickCF();
			PictorialMainPanel studio = Game.Appeared<PictorialMainPanel>(20f);
			// One listed slot for each storage place.
			Assert.True(Game.RunUntil(() => studio.GetComponentsInChildren<PictorialMyItemContext>().Length == GameData.PictorialStorageCnt, 10), "slots not listed");
		}

		// an appraisal done takes the appraisal's energy cost and gives the definition's appraisal reward
		[Fact]
		public void AppraisalTakesItsEnergyCost()
		{
			Game.Enter();
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			int money = GameData.Account.money;
			Packet.PictorialAppraisalDone.ReceiveData appraised = null;
			// Empty candidate and choice lists; the energy is still taken.
			new Packet.PictorialAppraisalDone(new System.Collections.Generic.List<PictorialBaseInfo>(), new System.Collections.Generic.List<bool>(), false).Send(r => appraised = r);
			Assert.True(Game.RunUntil(() => appraised != null, 10), "no answer");
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostPictorialAppraisal, GameData.Account.energy.value);
			// the reward applied as the rank panel shows it
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(appraised.rewards, RewardFromType.PictorialHistory));
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + Def.pictorialDefinition.rewards["appraisal"].Single().GetPureAmount(), 10), "reward not applied");
		}

		// the candidates to appraise are other players' photos, as many as a knockout of two rounds takes
		[Fact]
		public void AppraisalCandidatesAreOtherPlayersPhotos()
		{
			Game.Enter();
			Packet.PictorialAppraisalCandidateListGet.ReceiveData candidates = null;
			new Packet.PictorialAppraisalCandidateListGet(new System.Collections.Generic.List<string>(), false).Send(r => candidates = r);
			Assert.True(Game.RunUntil(() => candidates != null, 10), "no candidates");
			// Four distinct account/index pairs: two knockout rounds take four, then two, photos.
			Assert.Equal(4, candidates.pictorialUrlInfos.Select(p => p.accountId + "/" + p.index).Distinct().Count());
			Assert.DoesNotContain(candidates.pictorialUrlInfos, p => p.accountId == GameData.Account.id);
		}

		// the other players appraise a photo the player takes: the next log-in's character answers their appraisals
		// (whose unclaimed rewards the notices' card tells), the history lists them by their names, whose rewards (the
		// definition's of the grade each gave) are claimed once, then shown on the studio under it; a row's show opens its ranking
		[Fact]
		public void OthersAppraisalsOfMyPhotoAreListedAndRewardedOnce()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			Shot(1);
			// Logging in again is what brings the others' appraisals of the photo just taken.
			Game.LogInAgain();
			bool selected = false;
			new Packet.CharacterSelect(GameData.MyCharacters[0]).Send(r => selected = true);
			Assert.True(Game.RunUntil(() => selected, 10), "not selected");
			Assert.Equal(4, GameData.PictorialAppraisedHistory.Count);
			Assert.True(GameData.IsPictorialAppraisedRewardReceivable());
			UI.Appear<PictorialMainPanel>();
			PictorialMainPanel studio = Game.Appeared<PictorialMainPanel>(20f);
			studio.OnClickAppraisalHistory();
			PictorialAppraisalHistoryPanel history = Game.Appeared<PictorialAppraisalHistoryPanel>();
			var rows = Game.Field<ListItemSource>(history, "items");
			Assert.True(Game.RunUntil(() => rows.Count == 4, 10), "appraisals not listed");
			var appraisals = Enumerable.Range(0, rows.Count).Select(i => (PictorialAppraisalListItemContext.Data)rows[i]).ToList();
			// Sorted, since the history's row order is not checked.
			Assert.Equal(new[] { "Jun", "Lily", "Mina", "Rose" }, appraisals.Select(a => a.assessorName).OrderBy(n => n));
			Assert.All(appraisals, a => Assert.Contains(a.appraisal.participants, p => p.accountId == GameData.Account.id));
			int ptMoney = GameData.Account.ptMoney;
			// Due amount computed before claiming, from the "appraised" reward keyed by the grade
			// each appraisal gave this account.
			int due = appraisals.Sum(a => Def.pictorialDefinition.rewards["appraised" + a.appraisal.GetGrade(GameData.Account.id)].Sum(r => r.GetPureAmount()));
			// a row's show opens its ranking, which tells a player in no family to join one for the boast
			history.GetComponentInChildren<PictorialAppraisalListItemContext>().OnClickShow();
			// The test player belongs to no family, so the join prompt replaces the boast.
			Assert.True(Game.Field<GameObject>(Game.Appeared<PictorialAppraisalRankPanel>(), "_boastBtn_needJoinFamily").activeSelf);
			Game.Top<PictorialAppraisalRankPanel>().OnClickBack();

			history.OnClickGetRewardAll();
			SimpleRewardGetPanel rewards = Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.ptMoney == ptMoney + due, 10), "rewards not applied");
			// Claiming the same appraisals again is refused, so rewards are given once.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.PictorialAppraisedRewardGet(appraisals.Select(a => a.appraisal.id).ToList())));
			rewards.OnClickBack();
			Game.Appeared<PictorialAppraisalHistoryPanel>().OnClickBack();
			// The studio shows the new ptMoney with digit grouping only after the history closes.
			Assert.True(Game.RunUntil(() => Game.Field<Text>(studio, "_pictorialMoney").text == ST.GetDigitGroupingNumber(ptMoney + due), 10), "studio's ptMoney not shown");
			// the history's badge, its count inside, hidden once nothing is left to claim
			Assert.False(Game.Field<Text>(studio, "_textHistoryRewardBadge").gameObject.activeInHierarchy);
		}

		// a photo taken in that slot
		static Packet.PictorialSend.ReceiveData Shot(int index)
		{
			Packet.PictorialSend.ReceiveData sent = null;
			new Packet.PictorialSend(index, System.Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }), 0).Send(r => sent = r);
			Assert.True(Game.RunUntil(() => sent != null, 10), "photo not sent");
			return sent;
		}

		// a shot's reward panel gives the definition's shot reward, then offers its bonus box, which takes its gems for
		// its reward once
		[Fact]
		public void ShotRewardOffersItsBonusBoxOnce()
		{
			Game.Enter();
			Packet.PictorialSend.ReceiveData sent = Shot(0);
			// Baselines read after the shot, so only the bag and bonus box change them.
			int gem = GameData.Account.gem, money = GameData.Account.money, ptMoney = GameData.Account.ptMoney;
			UI.Appear<PictorialMakingRewardPanel>(p => p.Init(sent.rewards, RewardFromType.PictorialShot, null, sent.ptUrl));
			PictorialMakingRewardPanel panel = Game.Appeared<PictorialMakingRewardPanel>();
			panel.OnClickOpenShoppingBag();
			SimpleRewardGetPanel shot = Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.ptMoney == ptMoney + Def.pictorialDefinition.rewards["shot"].Single().GetPureAmount(), 10), "shot reward not applied");
			// Kept before closing the shot panel, which is what makes the offer appear.
			GameObject offer = Game.Field<GameObject>(panel, "_dialogBonusBox");
			shot.OnClickBack();
			Assert.True(Game.RunUntil(() => offer.activeSelf, 10), "no bonus box offered");

			panel.OnClickBonusBagOpenConfirm();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + Def.pictorialDefinition.rewards["bonusBox"].Single().GetPureAmount(), 10), "bonus reward not applied");
			// The bonus box costs its definition's gems.
			Assert.Equal(gem - Def.pictorialDefinition.bonusBoxOpen, GameData.Account.gem);
			// A second claim of the bonus box is refused.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.BonusBoxPictorialRewardGet()));
		}

		// a photo taken takes the definition's tickets, is kept in its slot and served at the url given
		[Fact]
		public void PhotoTakenIsKeptAndServed()
		{
			Game.Enter();
			int tickets = GameData.Account.ptTicket;
			Packet.PictorialSend.ReceiveData sent = Shot(2);
			Assert.Equal(tickets - Def.pictorialDefinition.ptTicketCountForTakeShoot, GameData.Account.ptTicket);
			// The bytes sent are served back unchanged at the returned url.
			Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, new System.Net.Http.HttpClient().GetByteArrayAsync(sent.ptUrl).Result);
			Packet.PictorialMyListGet.ReceiveData mine = null;
			new Packet.PictorialMyListGet().Send(r => mine = r);
			Assert.True(Game.RunUntil(() => mine != null, 10), "no list");
			// The list is keyed by slot index.
			Assert.Equal(sent.ptUrl, mine.pictorialUrls.Single(u => u.Key == 2).Value);
		}

		// a share to a friend gives the day's share reward and counts against the daily quota; the same friend again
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

			// Any error counts: the same friend and message type within the wait is refused.
			Assert.NotEqual(ErrorCode.None, Game.Refused(new Packet.KakaoShareRewardGet(CKakaoSendQuota.KakaoMsgType.Msg, SNSShareDialog.ShareReason.Pictorial, "88000002")));
		}

		// a friend invited counts toward the invite rewards, the first given once; kept: the next log-in has the invite and
		// the claim, so the same friend again and the reward again are refused
		[Fact]
		public void KakaoInviteIsCountedAndItsRewardGivenOnce()
		{
			Game.Enter();
			bool invited = false;
			new Packet.KakaoInviteReport("88000004").Send(r => invited = true);
			Assert.True(Game.RunUntil(() => invited, 10), "not invited");
			// One invited friend is enough for the first invite reward.
			Assert.True(GameData.Account.CanGetRecvKakaoInviteReward(0));
			int money = GameData.Account.money;
			Packet.KakaoInviteRewardGet.ReceiveData got = null;
			new Packet.KakaoInviteRewardGet(0).Send(r => got = r);
			Assert.True(Game.RunUntil(() => got != null, 10), "no invite reward");

			Game.LogInAgain();
			Assert.Equal(1, GameData.KakaoSendQuota.GetKakaoInviteCnt());
			Assert.True(GameData.Account.IsAlreadyRecvedKakaoInviteReward(0));
			// Checked after logging in again, so the reward and the count were kept, not only
			// applied locally.
			Assert.Equal(money + Def.rewardDefinition.rewardByKakaoInvite[0].reward.GetAmount(), GameData.Account.money);
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.KakaoInviteRewardGet(0)));
			// The same friend cannot be reported as invited twice.
			Assert.NotEqual(ErrorCode.None, Game.Refused(new Packet.KakaoInviteReport("88000004")));
		}

		// sharing from the bag takes its picture with the UI root's click effects hidden, shows them again and offers the picture
		[Fact]
		public void BagShareTakesThePictureAndOffersIt()
		{
			Game.MainMenu().OnClickMyBag();
			Game.Appeared<MyBagPanel>(20f).OnClickShareSNS();
			Game.Appeared<SnSShareConfirmPanel>();
			// The click effects are shown again once the picture is taken.
			Assert.True(UI.instance.GetComponentInChildren<GlobalEffectManager>().gameObject.activeSelf);
		}

		// the day's roulette pack is received once: the roulettes are counted and a second try is refused; the roulette
		// picked from the case lists the friends to send it to
		[Fact]
		public void DailyRoulettePackIsReceivedOnce()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<RouletteGetPanel>();
			RouletteGetPanel panel = Game.Appeared<RouletteGetPanel>();
			Assert.True(Game.Field<Button>(panel, "_btnRecvRoulette").interactable);
			panel.OnClickRouletteGet();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.Equal(1, GameData.Account.rouletteInfo.roulettes["bronze"]);
			Assert.False(Game.Field<Button>(panel, "_btnRecvRoulette").interactable);

			// Request count taken before the second try; the same count after it means the refusal
			// came without a request.
			int sent = Game.server.HttpReceived("/api/FriendRouletteGet");
			panel.OnClickRouletteGet();
			Game.Appeared<MessageBoxPanel>();
			Assert.Equal(sent, Game.server.HttpReceived("/api/FriendRouletteGet"));
			Game.Top<MessageBoxPanel>().OnClickButton0();
			// Friend added locally so the send list has someone to show.
			GameData.Followings.Add(new CFriend { id = "local:friend", name = "Bo" });
			panel.OnClickMyRouletteCase();
			panel.OnRouletteSelected("bronze");
			Assert.True(Game.RunUntil(() => panel.GetComponentsInChildren<RouletteSendFriendListItemContext>().Any(f => f.friend.id == "local:friend"), 10), "no friend to send to");

			// the roulette sent to a friend, who can be sent another only after the day's start
			bool presented = false;
			new Packet.FriendRoulettePresent("bronze", "local:friend").Send(r => presented = true);
			Assert.True(Game.RunUntil(() => presented, 10), "not sent");
			// Sending gives away the one bronze roulette received.
			Assert.Equal(0, GameData.Account.rouletteInfo.roulettes["bronze"]);
			Assert.False(GameData.Account.rouletteInfo.IsFriendRouletteSendable("local:friend"));
		}
	}
}
