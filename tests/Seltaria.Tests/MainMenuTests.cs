using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// the main menu and its status bar, as the player first sees them.
	public class MainMenuTests : IDisposable
	{
		/// <summary>
		/// The real-time link is closed after each test, whatever it asserted.
		/// </summary>
		public void Dispose()
		{
			TcpServer.Disconnect();
		}

		// the level-up package's event button, which the menu spawns and wires itself, opens the package; it stays
		// once the attendance is received (its badge counts the package's rewards, not the attendance's)
		[Fact]
		public void LevelupPackageEventButtonOpensThePackage()
		{
			MainMenuPanel menu = Game.MainMenu();
			menu.OnClickAttendEvent();
			Game.Appeared<AttendEventDialog>().OnClickReceive();
			SimpleRewardGetPanel reward = Game.Appeared<SimpleRewardGetPanel>();
			// The reward panel cannot be closed until its close area turns on.
			Assert.True(Game.RunUntil(() => Game.Field<GameObject>(reward, "_clickAreaClose").activeSelf, 10), "reward panel stays locked");
			reward.OnClickBack();
			Game.Appeared<AttendEventDialog>().OnClickBack();
			Assert.Same(menu, Game.Appeared<MainMenuPanel>());
			// Found by name prefix because the menu creates the button at run time and no field
			// holds it. Single fails if there are none or several.
			Button button = menu.GetComponentsInChildren<Button>().Single(b => b.gameObject.name.StartsWith("levelupPkgBtn@it"));
			button.OnPointerClick(null);
			Game.Appeared<LevelupPkgPanel>();
		}

		// once the first tutorial is done (its balloon tapped, then on the world tour), the notification card's tap
		// starts the tutorial its notification names, whose balloon shows; the login events' card names the start event
		[Fact]
		public void NotificationCardsTapShowsItsTutorialBalloon()
		{
			MainMenuPanel menu = Game.MainMenu();
			TutorialManager tutorial = TutorialManager.Instance;
			var balloon = tutorial.transform.Find("Message").GetComponent<Text>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon");
			tutorial.OnClickMessage();
			// Runs three seconds of frames, letting the balloon's tap play out before the next
			// click.
			Game.RunUntil(() => false, 3f);
			menu.OnClickFashionShow();
			SingleModePanel map = Game.Appeared<SingleModePanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the world tour");
			tutorial.OnClickMessage();
			// The world tour is left only after the first tutorial ends. Otherwise the event list
			// below does not pop up by itself.
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null, 10), "first tutorial not done");
			map.OnClickBack();
			// the event list pops up by itself on the menu, its start event's balloons shown on the list and on the start event's
			// page; once the list is closed, the attendance, received with its balloons
			EventListDialog events = Game.Appeared<EventListDialog>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the event list");
			tutorial.OnClickMessage();
			events.GetComponentsInChildren<EventListItemContext>().Single(e => e.data.eventId == "newStartReward").OnClick();
			EventPopupPanel start = Game.Appeared<EventPopupPanel>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the start event");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null, 10), "start event's tutorial not done");
			start.OnClickBack();
			Game.Appeared<EventListDialog>().OnClickBack();
			AttendEventDialog board = Game.Appeared<AttendEventDialog>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the attendance");
			tutorial.OnClickMessage();
			board.OnClickReceive();
			SimpleRewardGetPanel reward = Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => Game.Field<GameObject>(reward, "_clickAreaClose").activeSelf, 10), "reward panel stays locked");
			reward.OnClickBack();
			Game.Appeared<AttendEventDialog>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the attendance received");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null, 10), "attendance's tutorial not done");
			board.OnClickBack();
			Assert.True(Game.RunUntil(() => Game.Top<MainMenuPanel>() == menu && menu.state == PanelState.Top, 10), "menu not back");

			NotiManager card = menu.GetComponentInChildren<NotiManager>();
			// Both active and fully opaque: the card may be active while still fading in.
			UnityEngine.CanvasGroup shown = Game.Field<UnityEngine.CanvasGroup>(card, "_group");
			Assert.True(Game.RunUntil(() => shown.gameObject.activeSelf && shown.alpha == 1f, 10), "no card shown");
			Assert.Equal("New start gifts", Game.Field<Text>(card, "_title").text);
			card.OnClickNoti();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon for the card");
			Assert.Equal("LoginEventGuide", tutorial.CurrentRunningTutorial.Name);
			Assert.Equal("Tap the login event for your reward.", balloon.text);
		}

		// SSyncInformation: the account's assets pushed by the server are taken and shown on the status bar
		[Fact]
		public void PushedAssetsShowOnTheStatusBar()
		{
			Game.MainMenu();
			int money = GameData.Account.money + 500;
			// The push carries the whole account, so the current one is serialized and only money
			// and gem are changed. The other fields arrive as they already are.
			JObject account = JObject.Parse(JsonMapper.Serialize(GameData.Account));
			account["money"] = money;
			// the gem balance pushed with it is taken too
			int gem = GameData.Account.gem + 30;
			account["gem"] = gem;
			Game.server.TcpPush("SSyncInformation", new JObject { ["account"] = account });
			Assert.True(Game.RunUntil(() => GameData.Account.money == money, 10), "assets not synced");
			// The label shows the amount through the digit-grouping format string.
			Assert.Equal(string.Format(ST.Get("format_digitGrouping"), money), UI.instance.statusBar._labelMoney.text);
			Assert.Equal(gem, GameData.Account.gem);
		}
	}
}
