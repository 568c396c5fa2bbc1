using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// J27 pictorial studio, J33 friend roulette: each through its panel's own handlers.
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

		// J28: an appraisal done takes the appraisal's energy cost
		[Fact]
		public void AppraisalTakesItsEnergyCost()
		{
			Game.Enter();
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			bool done = false;
			new Packet.PictorialAppraisalDone(new System.Collections.Generic.List<PictorialBaseInfo>(), new System.Collections.Generic.List<bool>(), false).Send(r => done = true);
			Assert.True(Game.RunUntil(() => done, 10), "no answer");
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostPictorialAppraisal, GameData.Account.energy.value);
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
