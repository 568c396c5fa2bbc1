using System;
using System.Linq;
using Seltaria;
using Seltaria.Internal;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// the Seltaria SDK facade over its stand-in, reached through the providers the release build uses.
	public class SdkTests
	{
		static string Panels()
		{
			// Joined stack of panel type names, used as the failure message of each wait; empty
			// rather than throwing while no UI exists yet.
			return string.Join(",", UI.instance == null ? new string[0] : UI.GetAllPanelContextsInStack().Select(p => p.GetType().Name));
		}

		static bool Shown<T>() where T : PanelContext
		{
			// Searches the whole stack, not only the top, so a reward panel behind a message box
			// still counts.
			return UI.instance != null && UI.GetAllPanelContextsInStack().Any(p => p is T);
		}

		// the Main scene until the login buttons show, agreeing to the terms when asked
		static LoginPanel StartToLoginButtons()
		{
			Host.Program.StartMainScene();
			// Waits for either outcome because the terms dialog shows only when asked; the buttons
			// alone mean no terms were pending.
			Assert.True(Game.RunUntil(() => Game.Top<TermsDialog>() != null || (Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().LoginButtonVisible), 20), Panels());
			if (Game.Top<TermsDialog>() != null)
			{
				// All terms must be agreed before OK is accepted.
				Game.Top<TermsDialog>().OnCheckedAgreeAll(true);
				Game.Top<TermsDialog>().OnClickOK();
				Assert.True(Game.RunUntil(() => Game.Top<LoginPanel>() != null && Game.Top<LoginPanel>().LoginButtonVisible, 20), Panels());
			}
			return Game.Top<LoginPanel>();
		}

		// the guest button and its confirmation, until the provider is ready
		static void LogInAsGuest(LoginPanel login)
		{
			login.OnClickGuestLogin();
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), Panels());
			// The first button confirms the guest prompt.
			Game.Top<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => PhoneInterface.authProvider.Authorized(), 20), Panels());
		}

		[Fact]
		public void GuestLogin_SetsTheProvidersUserAndToken()
		{
			Game.Reset();
			LoginPanel login = StartToLoginButtons();
			Assert.IsType<SeltariaAuthProvider>(PhoneInterface.authProvider);
			// a Kakao user logged in and out first in this session (the terms then asked again): the guest is reported, not the Kakao user
			PhoneInterface.authProvider.Login(AuthProvider.LoginType.Kakao, null);
			Assert.True(Game.RunUntil(() => PhoneInterface.authProvider.Authorized(), 20), Panels());
			Assert.False(string.IsNullOrEmpty(PhoneInterface.authProvider.localUser.name));
			bool loggedOut = false;
			PhoneInterface.authProvider.Logout(b => loggedOut = true);
			Assert.True(Game.RunUntil(() => loggedOut, 10), Panels());
			// Terms shown again after the logout, accepted here without waiting for the login
			// buttons.
			PhoneInterface.authProvider.ShowTerms(null, null);
			Assert.True(Game.RunUntil(() => Game.Top<TermsDialog>() != null, 10), Panels());
			Game.Top<TermsDialog>().OnCheckedAgreeAll(true);
			Game.Top<TermsDialog>().OnClickOK();

			// Reuses the login panel found before the Kakao login.
			LogInAsGuest(login);

			AuthProvider auth = PhoneInterface.authProvider;
			Assert.True(SeltariaSDK.Instance.LoggedInUserId > 0);
			// The provider's id is the SDK's numeric user id as a decimal string.
			Assert.Equal(SeltariaSDK.Instance.LoggedInUserId.ToString(), auth.localUser.id);
			// Empty name for the guest, while the Kakao user's name was non-empty, shows the
			// earlier Kakao user is not the one reported.
			Assert.True(string.IsNullOrEmpty(auth.localUser.name));
			Assert.Equal(AuthProvider.LoginType.Guest, auth.localUser.loginType);
			Assert.False(string.IsNullOrEmpty(auth.authToken));
			Assert.True(SeltariaSDK.Instance.IsGuest);
		}

		[Fact]
		public void AutoLogin_RefusedBeforeAnyLogin_AcceptedOnTheNextStart()
		{
			Game.Reset();
			LoginPanel login = StartToLoginButtons();
			// Nothing is logged in before the first login, so no automatic login took place.
			Assert.Equal(AuthProvider.Status.logoff, PhoneInterface.authProvider.status);
			LogInAsGuest(login);
			AuthProvider first = PhoneInterface.authProvider;

			// the next start of the game on this device: a fresh engine, the same player folder
			EngineLoop.Reset();
			EngineLoop.resourcesPath = Host.Program.ResourcesFor(Game.httpPort);
			GameData.instance.Clear();
			Host.Program.StartMainScene();

			// Requiring a different provider object keeps the first start's authorization from
			// passing this wait.
			Assert.True(Game.RunUntil(() => PhoneInterface.authProvider != first && PhoneInterface.authProvider.Authorized(), 20), Panels());
			Assert.Equal(first.localUser.id, PhoneInterface.authProvider.localUser.id);
			// An automatic login leaves the login buttons hidden.
			Assert.False(Game.Top<LoginPanel>().LoginButtonVisible);
		}

		[Fact]
		public void CashPurchase_FailsUnpaid_GrantsOnlyWhenPaid()
		{
			Game.Reset();
			LogInAsGuest(StartToLoginButtons());
			Assert.True(Game.RunUntil(() => Def.AllDataReady(), 30), "definitions");
			// the login answered, its notice closed
			Assert.True(Game.RunUntil(() => Game.Top<NoticeDialog>() != null, 30), Panels());
			Game.Top<NoticeDialog>().OnClickBack();
			// as LoginPanel.OnReceiveLogin does once the game server accepted the login
			PhoneInterface.billingProvider.InitBilling();
			try
			{
				// unpaid: an error box, and no ShopItemPurchase (whose reply would show the reward panel)
				PhoneInterface.billingProvider.RequestBilling("1");
				Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), Panels());
				// Its result is ignored: it only gives a wrongly granted reward panel time to
				// appear before the check below.
				Game.RunUntil(() => Shown<SimpleRewardGetPanel>(), 1);
				Assert.False(Shown<SimpleRewardGetPanel>(), Panels());
				Game.Top<MessageBoxPanel>().OnClickButton0();

				// Static flag; it is reset in finally so later tests see unpaid purchases again.
				SeltariaSDKNativeLibraryStandIn.payPurchases = true;
				PhoneInterface.billingProvider.RequestBilling("1");
				Assert.True(Game.RunUntil(() => Shown<SimpleRewardGetPanel>(), 10), Panels());
			}
			finally
			{
				SeltariaSDKNativeLibraryStandIn.payPurchases = false;
			}
		}

		[Fact]
		public void Coupon_RedeemsOnce_RefusedTheSecondTime()
		{
			Game.Reset();
			LogInAsGuest(StartToLoginButtons());
			UI.Appear<MyStatusDialog>();
			Assert.True(Game.RunUntil(() => Game.Top<MyStatusDialog>() != null, 10), Panels());
			MyStatusDialog status = Game.Top<MyStatusDialog>();

			// typed into the coupon field, whose listener keeps it
			status.OnClickCoupon();
			Game.Field<UnityEngine.UI.InputField>(status, "_input").text = "SELTARIA2018";
			status.OnClickSubmitCoupon();
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), Panels());
			Assert.Equal(ST.Get("titleCouponRegisterComplete"), Game.Top<MessageBoxPanel>().Title);
			Assert.True(GameData.SeltariaGiftInventory.HasSeltariaGiftById(5101));
			Game.Top<MessageBoxPanel>().OnClickButton0();
			// Waits for the first box to close so the next wait cannot match it.
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() == null, 10), Panels());

			status.OnClickCoupon();
			// Second attempt sets the value through the change handler rather than the field.
			status.OnChangeCouponValue("SELTARIA2018");
			status.OnClickSubmitCoupon();
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), Panels());
			Assert.Equal(ST.Get("titleSeltariaError127"), Game.Top<MessageBoxPanel>().Title);
		}
	}
}
