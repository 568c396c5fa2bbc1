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
		// a panel's [SerializeField] (what the prefab wires)
		static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		static T Appeared<T>() where T : PanelContext
		{
			Assert.True(Game.RunUntil(() => Game.Top<T>() != null && Game.Top<T>().state == PanelState.Top, 10), typeof(T).Name + " not shown: " + string.Join(",", UI.GetAllPanelContextsInStack().Select(p => p.GetType().Name)));
			return Game.Top<T>();
		}

		// J27: a photo slot is made the profile's representative one from its select panel, which then closes
		[Fact]
		public void PhotoSlotIsMadeRepresentative()
		{
			Game.Enter();
			var slot = new PictorialMyItemContext.Data(1, false, new Texture2D(8, 8), false, "http://127.0.0.1/pictorial/1.jpg");
			UI.Appear<PictorialSelectPanel>(p => p.Init(slot));
			PictorialSelectPanel panel = Appeared<PictorialSelectPanel>();
			Assert.True(Field<Button>(panel, "_setRepresentButton").interactable);
			panel.OnClickSetRepresentPictorial();
			Assert.True(Game.RunUntil(() => GameData.RepresentPictorialIdx == 1 && Game.Top<PictorialSelectPanel>() == null, 10), "not made representative");
		}

		// J33: the day's roulette pack is received once: the roulettes are counted and a second try is refused
		[Fact]
		public void DailyRoulettePackIsReceivedOnce()
		{
			Game.Enter();
			UI.Appear<RouletteGetPanel>();
			RouletteGetPanel panel = Appeared<RouletteGetPanel>();
			Assert.True(Field<Button>(panel, "_btnRecvRoulette").interactable);
			panel.OnClickRouletteGet();
			Appeared<SimpleRewardGetPanel>();
			Assert.Equal(1, GameData.Account.rouletteInfo.roulettes["bronze"]);
			Assert.False(Field<Button>(panel, "_btnRecvRoulette").interactable);

			int sent = Game.server.HttpReceived("/api/FriendRouletteGet");
			panel.OnClickRouletteGet();
			Appeared<MessageBoxPanel>();
			Assert.Equal(sent, Game.server.HttpReceived("/api/FriendRouletteGet"));
		}
	}
}
