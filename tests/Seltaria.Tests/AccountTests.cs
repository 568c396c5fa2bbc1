using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// Terms, notices, profile, settings, account, notifications, and the event panels reached from the main menu.
	public class AccountTests
	{
		static void Until(Func<bool> done, float seconds = 20f)
		{
			// A run that is still not done when the limit passes fails the test, with
			// Host.Program.Describe() as the message.
			Assert.True(Game.RunUntil(done, seconds), Host.Program.Describe());
		}

		// the part of a panel that its field `name` holds, as the prefab wires it
		static T Part<T>(Component panel, string name) where T : class
		{
			// Type.GetField with NonPublic finds no private field declared on a base class. A
			// field that is not found makes GetValue throw a NullReferenceException, and a field
			// of another type makes the cast throw.
			return (T)panel.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(panel);
		}

		// a tap on the panel's check box `name` (its button)
		static void Tap(Component panel, string name)
		{
			// Taps the check box's own Button, so whatever is wired to its click runs as it would
			// for a player, instead of setting the box's Value directly.
			Part<UnityEngine.UI.Button>(Part<UGUICheckbox>(panel, name), "_button").OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
		}

		// waits for the message box ShowMessageBoxST(key) opens, then taps its first button
		static void Confirm(string key)
		{
			// The box is recognised only by its title, ST.Get("title" + key). A box opened under
			// another key is never matched, and the wait times out.
			Until(() => Game.Top<MessageBoxPanel>() != null && Game.Top<MessageBoxPanel>().Title == ST.Get("title" + key));
			Game.Top<MessageBoxPanel>().OnClickButton0();
		}

		// the Main scene (on the given player folder, else a new one), terms agreed, logged in through the login panel's button until "touch to start" shows
		static void LogInAt(Action<LoginPanel> tapLogin, string dataFolder = null)
		{
			Game.Start(dataFolder);
			Until(() => Game.Top<TermsDialog>() != null);
			// OK alone is refused (see Terms_RefusedUntilAgreed_ThenVersionGateRuns), so every
			// term is agreed first.
			Game.Top<TermsDialog>().OnCheckedAgreeAll(true);
			Game.Top<TermsDialog>().OnClickOK();
			// The panel can be on top before its login button shows, so tapLogin runs only once
			// the button is visible.
			Until(() => Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().LoginButtonVisible);
			tapLogin(Game.Top<LoginPanel>());
		}

		// logged in: the login notice in force closed as a player closes it, then "touch to start" shows
		static void UntilLoggedIn()
		{
			Until(() => Game.Top<NoticeDialog>() != null, 60f);
			// Closes the notice with the back handler, so the panel's "touch to start" can show.
			Game.Top<NoticeDialog>().OnClickBack();
			Until(() => Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().ClickNoticeVisible, 60f);
		}

		// a Kakao user leaves (unregisters) from the settings, until the app quits
		static void LeaveFromSettings()
		{
			UI.Appear<SettingsDialog>();
			Until(() => Game.Top<SettingsDialog>() != null);
			Game.Top<SettingsDialog>().OnClickLeave();
			Confirm("ConfirmUnregister");
			Confirm("UnregisterSuccess");
			// Leaving ends with the app asking to quit, not with a return to the login panel.
			Until(() => EngineLoop.quitRequested);
		}

		static void LogInAsGuest()
		{
			LogInAt(login =>
			{
				login.OnClickGuestLogin();
				// A guest log-in asks for confirmation before it goes on.
				Confirm("GuestLoginConfirm");
			});
			UntilLoggedIn();
		}

		// OK refused until both terms are checked; agreed, the SDK keeps it and the version gate (checkSeltariaVersion) reads the SDK's version
		[Fact]
		public void Terms_RefusedUntilAgreed_ThenVersionGateRuns()
		{
			// Set to a value the gate never writes, so the "1.0.0" checked below proves the gate
			// wrote it in this run.
			SettingsDialog.RecentVersion = "-";
			Game.Start();
			Until(() => Game.Top<TermsDialog>() != null);
			TermsDialog terms = Game.Top<TermsDialog>();
			// OK without agreement opens the ShouldAgreeRequired box.
			terms.OnClickOK();
			Confirm("ShouldAgreeRequired");
			// After the box is confirmed, the same dialog instance is on top again, not a new one.
			Until(() => Game.Top<TermsDialog>() == terms);
			Assert.False(SeltariaSDK.Instance.TermsAgreed);

			terms.OnCheckedAgreeAll(true);
			terms.OnClickOK();
			Until(() => Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().LoginButtonVisible);
			Assert.True(SeltariaSDK.Instance.TermsAgreed);
			// Agree-all also gives the night push consent.
			Assert.True(TermsDialog.NightPushAlarmEnabled);
			Assert.Equal("1.0.0", SettingsDialog.RecentVersion);
		}

		// the notices in force show one after another after login; "don't show for a day" keeps one away
		[Fact]
		public void LoginNotices_ShownInTurn_DontShowForADay()
		{
			int urls = 0, logins = 0;
			LogInAt(login =>
			{
				// Counted just before the tap, so any later rise is a request that sign-in made.
				urls = Game.server.HttpReceived("/api/UrlGet");
				logins = Game.server.HttpReceived("/api/Login");
				login.OnClickGuestLogin();
				Confirm("GuestLoginConfirm");
			});
			// the definitions asked again after sign-in (with UrlGet); to them, before the login answer, a second notice in force now
			Until(() => Game.server.HttpReceived("/api/UrlGet") > urls && Def.AllDataReady() && !Def.isBusy() && Game.server.HttpReceived("/api/Login") == logins, 60f);
			DateTime now = Util.SyncUtcNow;
			// Valid from a day before to a day after the synced clock's now, so it is in force
			// whenever the test runs.
			Def.noticeDefinition.notices.Add(new CNoticeDefinition.NoticePrototype { id = "n2", startDate = now.AddDays(-1), endDate = now.AddDays(1), imgUrl = Game.apiUrl + "/none.png", linkUrl = "http://127.0.0.1/notice", priority = 2 });
			Until(() => Game.Top<NoticeDialog>() != null, 60f);
			NoticeDialog dialog = Game.Top<NoticeDialog>();
			// the first notice's picture downloaded from the stand-in CDN
			Until(() => Part<UnityEngine.UI.RawImage>(dialog, "_texture").texture != null);
			Assert.Equal(640, Part<UnityEngine.UI.RawImage>(dialog, "_texture").texture.width);
			// Checked before back, so the back closes the first notice with "don't show for a
			// day".
			Part<UGUICheckbox>(dialog, "_checkDontShow1Day").Value = true;
			Assert.True(dialog.OnHardwareBack());
			// Back is handled, and the same dialog stays on top to show the next notice in force.
			Assert.Same(dialog, Game.Top<NoticeDialog>());

			// The first notice, kept away for a day, is no longer applied; n2 alone remains.
			Assert.Equal(new[] { "n2" }, Def.noticeDefinition.GetAppliedNotices(Util.SyncUtcNow).Select(n => n.id));
		}

		// the admin's instant notice pushed on the real-time link shows in the notice bar
		[Fact]
		public void InstantNotice_PushedOnTcp_Shown()
		{
			Game.Enter();
			AdminNoticeManager notices = AdminNoticeManager.Instance;
			UnityEngine.UI.Text text = Part<UnityEngine.UI.Text>(notices, "_instantMsg");
			// pushed until the link is identified and the push arrives
			Until(() =>
			{
				Game.server.TcpPush("SInstantNotice", new JObject { ["msg"] = "Server restarts at noon" });
				return text.text == "Server restarts at noon";
			});
			Assert.True(Part<GameObject>(notices, "_instant").activeSelf);
		}

		// answer `index` of the survey's list as its grid shows it: a blank row prefab bound by the dialog's own Binder
		static ResearchAnswerListItemContext Answer(CbtResearchDialog dialog, int index)
		{
			ListItemSource source = dialog.GetComponentsInChildren<ListItemSource>(true).Single();
			ResearchAnswerListItemContext row = ObjectPool.Spawn("Prefab/UIListItem/ResearchAnswerListItemContext").GetComponent<ResearchAnswerListItemContext>();
			source.FillContext(index, row);
			return row;
		}

		// each question needs an answer; the answers sent, the survey's reward is asked and given
		[Fact]
		public void CbtResearch_AnswersSent_RewardGiven()
		{
			Game.Enter();
			UI.Appear<CbtResearchDialog>();
			Until(() => Game.Top<CbtResearchDialog>() != null);
			CbtResearchDialog research = Game.Top<CbtResearchDialog>();
			// Next with no answer is refused with the DoNotInputResearchAnswer box.
			research.OnClickNext();
			Confirm("DoNotInputResearchAnswer");
			Until(() => Game.Top<CbtResearchDialog>() == research);
			Answer(research, 0).OnClick();
			research.OnClickNext();
			Answer(research, 1).OnClick();
			// Read just before Complete, so the difference is the survey's reward alone.
			long money = GameData.Account.money;
			int answers = Game.server.HttpReceived("/api/ResearchAnswerSend");
			research.OnClickComplete();
			Until(() => Game.Top<CbtResearchDialog>() == null);
			Assert.Equal(answers + 1, Game.server.HttpReceived("/api/ResearchAnswerSend"));
			Assert.Equal(money + 100, GameData.Account.money);
		}

		// my status shows the representative photo the account's info answers; a tap on the profile dialog's owned frame row changes the frame on the server, which the next log-in answers
		// with the avatar icon the game sent
		[Fact]
		public void MyStatus_ProfileFrameChange_Sent()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			bool represented = false;
			// PictorialSetRepresent is sent only from PictorialSend's reply, so the photo exists
			// before it is made representative.
			new Packet.PictorialSend(0, Convert.ToBase64String(new Texture2D(8, 8).EncodeToJPG()), 0).Send(r => new Packet.PictorialSetRepresent(0).Send(s => represented = true));
			Until(() => represented);
			// Counted before the dialog opens, so the wait sees the dialog's own AccountInfoGet.
			int infos = Game.server.HttpReceived("/api/AccountInfoGet");
			UI.Appear<MyStatusDialog>();	// MainMenuPanel.OnClickAvatarIcon
			Until(() => Game.Top<MyStatusDialog>() != null && Game.server.HttpReceived("/api/AccountInfoGet") > infos);
			MyStatusDialog status = Game.Top<MyStatusDialog>();
			// The photo area is read only after the loading image hides.
			Until(() => !Part<GameObject>(status, "_loadingImg").activeSelf);
			// the representative photo the account's info answers is shown
			Assert.True(Part<GameObject>(status, "_areaPictorial").transform.Find("areaExists").gameObject.activeSelf);

			status.OnClickPictureChange();
			Until(() => Game.Top<ProfileChangeDialog>() != null);
			int changes = Game.server.HttpReceived("/api/UserFrameChange");
			Game.Top<ProfileChangeDialog>().GetComponentsInChildren<UserFrameListItemContext>().Single(r => r.Data.frameId == "frame1").OnClick();
			Until(() => Game.server.HttpReceived("/api/UserFrameChange") > changes);
			Assert.Equal("frame1", GameData.FrameId);
			// Cleared locally, so "frame1" after the log-in can only have come from the server's
			// answer.
			GameData.Account.frameId = null;
			string icon = Convert.ToBase64String(new Texture2D(4, 4).EncodeToJPG());
			bool sent = false, loggedIn = false;
			new Packet.AvatarIconSend(icon).Send(r => sent = true);
			Until(() => sent);
			new PacketSequence.LoginSequence(r => loggedIn = true, (ec, em) => false);
			Until(() => loggedIn);
			Assert.Equal("frame1", GameData.FrameId);
			// The bytes served at avatarIconUrl are the same as the icon that was sent.
			Assert.Equal(icon, Convert.ToBase64String(new System.Net.Http.HttpClient().GetByteArrayAsync(GameData.avatarIconUrl).Result));
		}

		// the check boxes tapped and the slider moved change the settings and the SDK's push flags, are kept in PlayerPrefs,
		// and closing sends them
		[Fact]
		public void Settings_Toggled_SavedAndSentOnClose()
		{
			Game.Enter();
			UI.Appear<SettingsDialog>();
			Until(() => Game.Top<SettingsDialog>() != null);
			SettingsDialog settings = Game.Top<SettingsDialog>();
			// Read before the tap, so the checks below hold whatever the starting state.
			bool alarm = GameData.GameSettings.AlarmEnable;
			Tap(settings, "_checkAlarmEnable");
			Tap(settings, "_checkBlockMsgWithoutFriend");
			KakaoPicStatus kpic = GameData.GameSettings.KakaoPictureOption;
			// Advances the picture option by one of three values, wrapping round: 0 → 1, 1 → 2, 2
			// → 0 (checked below).
			settings.OnClickKpicSts();
			settings.OnClickTab(1);
			Part<UnityEngine.UI.Slider>(settings, "_BGMSlider").value = 0.3f;

			int updates = Game.server.HttpReceived("/api/GameSettingsUpdate");
			settings.OnClickBack();
			Until(() => Game.server.HttpReceived("/api/GameSettingsUpdate") > updates && Game.Top<SettingsDialog>() == null);
			Assert.Equal(!alarm, SeltariaSDK.Instance.PushServiceEnabled);

			// A fresh GameSettings reads back from PlayerPrefs, so it proves what was stored, not
			// what the live object holds.
			GameSettings kept = new GameSettings();
			kept.Init();
			Assert.Equal(!alarm, kept.AlarmEnable);
			Assert.True(kept.BlockMsgWithoutFriend);
			Assert.Equal((KakaoPicStatus)(((int)kpic + 1) % 3), kept.KakaoPictureOption);
			Assert.Equal(0.3f, kept.BGMVolume);
		}

		// a guest links Kakao from the settings, then logs out: the SDK and the game session are left, the app quits
		[Fact]
		public void Guest_LinksKakao_ThenLogsOut()
		{
			LogInAsGuest();
			UI.Appear<SettingsDialog>();
			Until(() => Game.Top<SettingsDialog>() != null);
			SettingsDialog settings = Game.Top<SettingsDialog>();
			// Tab 2 holds the add-auth button, which shows for a guest.
			settings.OnClickTab(2);
			Assert.True(Part<UnityEngine.UI.Button>(settings, "_btnAddAuth").gameObject.activeSelf);
			settings.OnClickAddAuth();
			Confirm("ConfirmAddAuth");
			Confirm("CompleteAddAuth");
			// Once linked, the SDK no longer reports a guest.
			Assert.False(SeltariaSDK.Instance.IsGuest);

			int logouts = Game.server.HttpReceived("/api/Logout");
			settings.OnClickLogout();
			Confirm("LogoutConfirm");
			Confirm("LogoutSuccess");
			Until(() => EngineLoop.quitRequested);
			Assert.Equal(logouts + 1, Game.server.HttpReceived("/api/Logout"));
			// Logout clears the session, the SDK's user, and its terms agreement, so the next
			// start asks for the terms again.
			Assert.False(Session.instance.isLoggedIn);
			Assert.Equal(0, SeltariaSDK.Instance.LoggedInUserId);
			Assert.False(SeltariaSDK.Instance.TermsAgreed);
		}

		// a Kakao user leaves (unregisters) from the settings; a relogin (MainScene.ProcessLogout) goes back to the login panel
		[Fact]
		public void KakaoUser_Unregisters_AndReloginReturnsToLogin()
		{
			LogInAt(login => login.OnClickKakaoLogin());
			UntilLoggedIn();
			LeaveFromSettings();
			Assert.Equal(0, SeltariaSDK.Instance.LoggedInUserId);
			Assert.False(SeltariaSDK.Instance.TermsAgreed);

			Game.Enter();
			// ProcessLogout is called only once the real-time link is up, so the null below shows
			// it closed the link.
			Until(() => TcpServer.conn != null);
			UnityEngine.Object.FindObjectOfType<MainScene>().ProcessLogout();
			Until(() => Game.Top<LoginPanel>() != null);
			Assert.Null(TcpServer.conn);
			Assert.Empty(GameData.MyCharacters);
		}

		// a Kakao log-in right after leaving is refused by the SDK as a pending unregister; the player confirms
		// cancelling it and is logged in as the same user; the terms agreed in full turned the SDK's push flags on
		[Fact]
		public void KakaoLogin_RightAfterLeaving_OffersToCancelTheUnregister()
		{
			LogInAt(login => login.OnClickKakaoLogin());
			UntilLoggedIn();
			// On because LogInAt agrees to all the terms.
			Assert.True(SeltariaSDK.Instance.PushServiceEnabled);
			Assert.True(SeltariaSDK.Instance.AllowedNightPush);
			int uid = SeltariaSDK.Instance.LoggedInUserId;
			LeaveFromSettings();

			// The same player folder as before, so the SDK still knows the pending unregister.
			LogInAt(login => login.OnClickKakaoLogin(), Environment.GetEnvironmentVariable("SELTARIA_DATA"));
			// Confirming this box cancels the unregister.
			Confirm("UnregisteredUser");
			UntilLoggedIn();
			Assert.Equal(uid, SeltariaSDK.Instance.LoggedInUserId);
		}

		// entering with a character schedules the start-event notification while push is on (as the terms' agree-all
		// sets it), in place of the one an earlier run set (its id the same in every run); with push switched off in the
		// settings it is not set again
		[Fact]
		public void StartEventNotification_SetOnEnter_NotWhenPushOff()
		{
			Game.Enter();
			// Sends CharacterSelect and returns only after its reply.
			Action select = () =>
			{
				bool selected = false;
				new Packet.CharacterSelect(GameData.MyCharacters[0]).Send(r => selected = true);
				Until(() => selected);
			};
			// Push on, as the terms' agree-all leaves it.
			GameData.GameSettings.AlarmEnable = true;
			// the device keeps the one an earlier run of the app set, under the id that run gave it
			File.WriteAllText(AndroidNativeProvider.NotificationsPath, "{\"760796425\":{\"id\":760796425,\"title\":\"Seltaria\",\"msg\":\"\",\"at\":\"2026-12-11T23:46:07Z\"}}");
			select();
			CGeneralDefinition.StartEventPushPrototype push = Def.generalDefinition.startEventPush.Single();
			// The scheduled time in UTC seconds, or 0 when none was stored.
			int at = PlayerPrefs.GetInt(push.title, 0);
			// Accepted within a minute of now + push.min minutes, or of 720 minutes (twelve hours)
			// later than that. For example, with min 30 the scheduled time is now + 1800 s or now
			// + 45000 s.
			Assert.True(Math.Abs(at - Util.GetCurrentUtcTimestamp() - push.min * 60) < 60 || Math.Abs(at - Util.GetCurrentUtcTimestamp() - (push.min + 720) * 60) < 60, at.ToString());
			// the device keeps it scheduled, in place of the earlier run's
			Assert.Equal(string.Format(ST.Get(push.text), GameData.Account.name), AndroidNativeProvider.LoadNotifications().Values.Single().msg);

			GameData.GameSettings.AlarmEnable = false;
			// Deleted first, so HasKey below shows this select did not set it again.
			PlayerPrefs.DeleteKey(push.title);
			select();
			Assert.False(PlayerPrefs.HasKey(push.title));
			// With push off, the earlier notification is removed too, not only left unrenewed.
			Assert.Empty(AndroidNativeProvider.LoadNotifications());
		}
	}
}
