using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// J27 pictorial studio, J33 friend roulette, J34 family join: each through its panel's own handlers.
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

		// J34: a player in no family sees the recommended families as rows; one tapped shows its detail, whose join
		// makes the player a member of it
		[Fact]
		public void ARecommendedFamilyIsJoinedFromItsRow()
		{
			Game.MainMenu().OnClickFamily();
			FamilyPanel panel = Game.Appeared<FamilyPanel>(20f);
			FamilyListItemContext row = null;
			Assert.True(Game.RunUntil(() => (row = panel.GetComponentsInChildren<FamilyListItemContext>().FirstOrDefault()) != null, 10), "no recommended family");
			row.OnClick();
			Game.Appeared<FamilyDetailPanel>(20f).OnClickJoin();
			Assert.True(Game.RunUntil(() => FamilyManager.IsJoinFamily(), 10), "not joined");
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
		}
	}
}
