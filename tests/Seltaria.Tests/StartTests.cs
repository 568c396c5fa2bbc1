using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	public class StartTests
	{
		// runs frames until done() holds; else fails showing the panels
		static void Until(System.Func<bool> done, float seconds = 30f)
		{
			// Describe() is an argument, so it is built on every call, passing or not
			Assert.True(Game.RunUntil(done, seconds), Host.Program.Describe());
		}

		// the login notice (one is in force in the stand-in data) closed, then LoginPanel's "tap to start"
		static void StartPastTheLoginNotice()
		{
			// the notice comes before LoginPanel's start can be used, so it is closed first; 60
			// seconds allows for the download before it
			Until(() => Game.Top<NoticeDialog>() != null, 60f);
			Game.Top<NoticeDialog>().OnClickBack();
			Until(() => Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().ClickNoticeVisible, 60f);
			Game.Top<LoginPanel>().OnClickStart();
		}

		// Unity's first scene, Splash, plays its movie and loads "Main", whose start shows the terms over LoginPanel
		[Fact]
		public void SplashSceneLoadsMainUpToTheTerms()
		{
			Game.Reset();
			Host.Program.StartSplashScene();
			// taken before the wait, so the assert below can see the object destroyed when Main
			// loaded
			SplashScene splash = Object.FindObjectOfType<SplashScene>();
			Until(() => Game.Top<TermsDialog>() != null, 20f);
			Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			// Unity's == reports a destroyed object as null though the reference is kept;
			// Assert.Null would not
			Assert.True(splash == null);
			// the stack is listed top first: the terms lie over LoginPanel
			Assert.Equal(new[] { "TermsDialog", "LoginPanel" }, UI.GetAllPanelContextsInStack().Select(p => p.GetType().Name));
		}

		// the program started as Unity starts it: terms, guest log-in, the download, the login notice, the account name,
		// a new female character, its selection, and the main menu showing the character the server returned
		[Fact]
		public void GuestReachesMainMenuWithNewCharacter()
		{
			Game.Start();
			Until(() => Game.Top<TermsDialog>() != null, 20f);
			Game.Top<TermsDialog>().OnCheckedAgreeAll(true);
			Game.Top<TermsDialog>().OnClickOK();
			Until(() => Game.Top<LoginPanel>() != null);
			Game.Top<LoginPanel>().OnClickGuestLogin();
			Until(() => Game.Top<MessageBoxPanel>() != null);
			Game.Top<MessageBoxPanel>().OnClickButton0();
			StartPastTheLoginNotice();

			Until(() => Game.Top<StartStoryPanel>() != null);
			StartStoryPanel story = Game.Top<StartStoryPanel>();
			GameObject nameInput = Game.Field<GameObject>(story, "_accountNameInputObj");
			GameObject cover = Game.Field<Image>(story, "_cover").gameObject;
			// Next is only tapped once the cover is gone
			Until(() => !cover.activeSelf);
			// tapped once per check, as often as the story needs, until the name input is shown
			Until(() =>
			{
				story.OnClickNext();
				return nameInput.activeSelf;
			});
			// a name of characters ngWordDefinition does not allow is refused; its "_" is allowed
			Game.Field<InputField>(story, "_inputAccountName").text = "Bad Name!";
			story.OnClickAccountNameSet();
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			// the refused name's box is gone and the story is on top again before the second name
			Until(() => Game.Top<StartStoryPanel>() == story);
			Game.Field<InputField>(story, "_inputAccountName").text = "Player_Two";
			story.OnClickAccountNameSet();
			Until(() => Game.Top<CharacterSelectPanel>() != null && Game.Top<CharacterSelectPanel>().state == PanelState.Top);
			Assert.Equal("Player_Two", GameData.Account.name);
			// the new account's empty list shows the first tutorial's balloon, done once the character is made
			Until(() => TutorialManager.Instance.CurrentRunningTutorial?.Name == "CharacterCreate");
			TutorialManager.Instance.OnClickMessage();

			// the second slot's create button, shown on the empty list, only tells its stage condition: the list stays
			CharacterSelectPanel select = Game.Top<CharacterSelectPanel>();
			select.OnClickCharacterCreate(1);
			// same panel on top: the second slot opened nothing
			Assert.Same(select, Game.Top<CharacterSelectPanel>());
			Game.Top<CharacterSelectPanel>().OnClickCharacterCreate(0);
			Until(() => Game.Top<CharacterCreatePanel>() != null);
			CharacterCreatePanel create = Game.Top<CharacterCreatePanel>();
			// the face categories listed once the avatar is loaded
			Until(() => Game.Field<ListItemSource>(create, "items_category").Count > 0);
			// "Next" moves the stage from the face to the dress to the name (the stage toggles' listeners)
			create.OnClickSelectFace();
			Assert.Equal(1, Game.Field<int>(create, "_stageNum"));
			// the face tab tapped takes the stage back (the tabs' group turned it off), "Next" again to the dress
			Game.Field<Toggle[]>(create, "_stageToggles")[0].OnPointerClick(null);
			Assert.Equal(0, Game.Field<int>(create, "_stageNum"));
			create.OnClickSelectFace();
			Assert.Equal(1, Game.Field<int>(create, "_stageNum"));
			create.OnClickSelectDress();
			Assert.Equal(2, Game.Field<int>(create, "_stageNum"));
			// no name yet: the message box over the panel leaves its stage and avatar as they were
			LayeredAvatar avatar = Game.Field<AvatarContext>(create, "_avatarContext").GetAvatar(0);
			create.OnClickCreateCharacter();
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			Until(() => Game.Top<CharacterCreatePanel>() == create && create.state == PanelState.Top);
			Assert.NotNull(avatar);
			Assert.Same(avatar, Game.Field<AvatarContext>(create, "_avatarContext").GetAvatar(0));
			Assert.Equal(2, Game.Field<int>(create, "_stageNum"));
			Game.Field<InputField>(create, "_inputCharacterName").text = "Alice";
			create.OnClickCreateCharacter();

			// the main menu's lazy loads done (Init, the avatar, the event buttons, the notifications)
			Until(() => Game.Top<MainMenuPanel>() != null && Game.Top<MainMenuPanel>().state == PanelState.Top);
			Assert.False(string.IsNullOrEmpty(GameData.Character.id));
			Assert.Equal("Alice", GameData.Character.name);
			Assert.Equal(Gender.w, GameData.Character.gender);
			// Single also proves exactly one character exists, the one selected
			Assert.Same(GameData.MyCharacters.Single(), GameData.Character);
			// the tutorial may be recorded done after the menu shows, so this is waited for
			Until(() => GameData.Account.CheckTutorialDone("CharacterCreate"));

			// the status bar's change-character button goes back to the character list
			UI.instance.statusBar.OnClickChangeCharacter();
			Until(() => Game.Top<CharacterSelectPanel>() != null && Game.Top<CharacterSelectPanel>().state == PanelState.Top);
		}

		// the app run again on the player's folder logs in by itself and selects from the character made before
		[Fact]
		public void ReturningPlayerSelectsTheCharacterMadeBefore()
		{
			Game.Enter();
			bool named = false;
			// the account is named before the start; the start below goes from the notice straight
			// to the character list
			new Packet.AccountNameSet("Player").Send(r => named = true);
			Until(() => named);
			// the folder from SELTARIA_DATA must already hold "Alice" from an earlier run
			Game.Start(System.Environment.GetEnvironmentVariable("SELTARIA_DATA"));
			// (Game.Enter named no account and logged in past the terms)
			Until(() => Game.Top<TermsDialog>() != null);
			Game.Top<TermsDialog>().OnCheckedAgreeAll(true);
			Game.Top<TermsDialog>().OnClickOK();
			StartPastTheLoginNotice();
			Until(() => Game.Top<CharacterSelectPanel>() != null);
			Assert.Equal("Alice", GameData.MyCharacters.Single().name);
		}
	}
}
