// Stands in for the native Seltaria SDK library (patisdk) on every platform that is neither Android nor iOS.
// Sign-in, terms, push flags, gifts, coupons, cash products and Kakao are answered on this machine, through the
// same CSCallback/JSON path as the native library (answers come on the next UpdateCallback). Its data is sdkdata.json
// beside it (copied to the output); what the SDK keeps on the device is SeltariaSDK.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Seltaria.Internal
{
	public class SeltariaSDKNativeLibraryStandIn : SeltariaSDKNativeLibrary
	{
		// Set only by a test's own call: purchases are paid. Left false, every purchase fails (unpaid).
		public static bool payPurchases;

		// an unregistered user is kept this long, while a log-in may cancel the unregister
		private const int unregisterPendingSecs = 7 * 24 * 3600;

		// what the SDK keeps on the device
		private class State
		{
			public int loginUid;
			public AuthType loginType;
			public Dictionary<AuthType, int> uids = new Dictionary<AuthType, int>();
			public Dictionary<int, long> unregistered = new Dictionary<int, long>();	// uid -> time of the unregister (ms)
			public bool termsAgreed;
			public bool pushEnabled = true;
			public bool nightPushAllowed;
			public List<int> consumedGifts = new List<int>();
			public Dictionary<string, long> coupons = new Dictionary<string, long>();	// redeemed code -> time (ms)
			public Dictionary<string, int> purchases = new Dictionary<string, int>();	// pid -> count
			public int paid;
			public int bonus;
		}

		private readonly JObject data;
		private readonly List<Action> answers = new List<Action>();
		private CSCallback? purchaseCashCallback;
		private CSCallback? pushArrivedCallback;	// no push service here: nothing arrives through it
		private bool kakaoReady;
		private bool chatRoomsServed;

		public SeltariaSDKNativeLibraryStandIn()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "sdkdata.json");
			if (File.Exists(path))
			{
				data = JObject.Parse(File.ReadAllText(path));
			}
		}

		private static string StatePath
		{
			get { return Path.Combine(Application.persistentDataPath, "SeltariaSDK.json"); }
		}

		private static State Load()
		{
			return File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) : new State();
		}

		private static void Save(State state)
		{
			File.WriteAllText(StatePath, JsonConvert.SerializeObject(state));
		}

		// queued like the native library's answers: callback.fn(id, json) on the next UpdateCallback
		private void Answer(CSCallback callback, object answer)
		{
			string json = JsonConvert.SerializeObject(answer);
			answers.Add(() =>
			{
				IntPtr ptr = Marshal.StringToCoTaskMemUTF8(json);
				try
				{
					callback.fn(callback.id, ptr);
				}
				finally
				{
					Marshal.FreeCoTaskMem(ptr);
				}
			});
		}

		private void Fail(CSCallback failure, object errorCode, string errorMsg, object otherInfos = null)
		{
			Answer(failure, new { errorCode = errorCode, errorMsg = errorMsg, otherInfos = otherInfos ?? new { } });
		}

		private static long NowMs()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		void SeltariaSDKNativeLibrary.UpdateCallback()
		{
			List<Action> due = new List<Action>(answers);
			answers.Clear();
			foreach (Action answer in due)
			{
				answer();
			}
		}

		bool SeltariaSDKNativeLibrary.InitSDK()
		{
			return data != null;
		}

		void SeltariaSDKNativeLibrary.SetTestMode()
		{
			// the test server is a native-side setting: nothing to switch here
		}

		void SeltariaSDKNativeLibrary.GameLaunched()
		{
			// launch attribution goes to the SDK's server, which is not here
		}

		void SeltariaSDKNativeLibrary.GetVersionInfo(CSCallback success, CSCallback failure)
		{
			Answer(success, data["version"]);
		}

		#region login

		private static AuthType AuthTypeOf(string auth)
		{
			return (AuthType)Enum.Parse(typeof(AuthType), (string)JObject.Parse(auth)["type"]);
		}

		private object LoginAnswer(State state)
		{
			Dictionary<string, object> otherInfos = new Dictionary<string, object>();
			if (state.loginType == AuthType.kakao)
			{
				otherInfos["userinfo"] = data["kakaoUser"];
			}
			return new { uid = state.loginUid, timestamp = (int)(NowMs() / 1000), authToken = Guid.NewGuid().ToString("N"), otherInfos = otherInfos };
		}

		// each auth type keeps its own local user id on this machine; a user unregistered in the last
		// unregisterPendingSecs is refused with -130 (status, timeleft) unless the log-in cancels the unregister
		private void LogIn(string auth, bool cancelUnregister, CSCallback success, CSCallback failure)
		{
			AuthType type = AuthTypeOf(auth);
			if (type == AuthType.none)
			{
				Fail(failure, -120, "no auth type");
				return;
			}
			State state = Load();
			int uid;
			long unregisteredAt;
			if (state.uids.TryGetValue(type, out uid) && state.unregistered.TryGetValue(uid, out unregisteredAt))
			{
				long timeleft = unregisterPendingSecs - (NowMs() - unregisteredAt) / 1000;
				if (timeleft > 0 && !cancelUnregister)
				{
					Fail(failure, -130, "unregistering user", new { status = "unregistering", timeleft = timeleft });
					return;
				}
				if (timeleft > 0)
				{
					state.unregistered.Remove(uid);
				}
				else
				{
					state.uids.Remove(type);	// deleted: a new user below
				}
			}
			if (!state.uids.TryGetValue(type, out uid))
			{
				uid = new System.Random().Next(100000, int.MaxValue);
				state.uids[type] = uid;
			}
			state.loginUid = uid;
			state.loginType = type;
			Save(state);
			Answer(success, LoginAnswer(state));
		}

		private static void ClearLogin(State state)
		{
			state.loginUid = 0;
			state.loginType = AuthType.none;
		}

		void SeltariaSDKNativeLibrary.TryAutoLogin(CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "no login info on this device");
				return;
			}
			Answer(success, LoginAnswer(state));
		}

		void SeltariaSDKNativeLibrary.Login(bool enableAutoLogin, string auth, CSCallback success, CSCallback failure)
		{
			// the game always passes false; the login is kept either way, as TryAutoLogin needs it
			LogIn(auth, false, success, failure);
		}

		void SeltariaSDKNativeLibrary.LoginCancelUnregister(string auth, CSCallback success, CSCallback failure)
		{
			LogIn(auth, true, success, failure);
		}

		void SeltariaSDKNativeLibrary.AddAuth(string auth, CSCallback success, CSCallback failure)
		{
			AuthType type = AuthTypeOf(auth);
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "not logged in");
				return;
			}
			if (state.uids.ContainsKey(type))
			{
				Fail(failure, -125, "already linked");
				return;
			}
			state.uids[type] = state.loginUid;
			state.loginType = type;
			Save(state);
			Answer(success, new { });
		}

		void SeltariaSDKNativeLibrary.Logout(CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "not logged in");
				return;
			}
			ClearLogin(state);
			Save(state);
			Answer(success, new { });
		}

		bool SeltariaSDKNativeLibrary.ClearLocalLoginInfo()
		{
			State state = Load();
			ClearLogin(state);
			Save(state);
			return true;
		}

		void SeltariaSDKNativeLibrary.Unregister(string password, CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "not logged in");
				return;
			}
			state.unregistered[state.loginUid] = NowMs();
			ClearLogin(state);
			Save(state);
			Answer(success, new { });
		}

		void SeltariaSDKNativeLibrary.RemoveGuestInfoPermanently()
		{
			State state = Load();
			state.uids.Remove(AuthType.guest);
			Save(state);
		}

		void SeltariaSDKNativeLibrary.RemoveTermsPermanently()
		{
			State state = Load();
			state.termsAgreed = false;
			Save(state);
		}

		bool SeltariaSDKNativeLibrary.IsGuest()
		{
			return Load().loginType == AuthType.guest;
		}

		bool SeltariaSDKNativeLibrary.IsEnableAutoLogin()
		{
			return Load().loginUid != 0;
		}

		int SeltariaSDKNativeLibrary.GetLoggedInUserId()
		{
			return Load().loginUid;
		}

		int SeltariaSDKNativeLibrary.GetLoggedInAuthType()
		{
			return (int)Load().loginType;
		}

		#endregion

		#region gifts, coupons

		// the listed gifts and those of redeemed coupons, less the consumed ones
		private List<JToken> Gifts(State state)
		{
			List<JToken> gifts = new List<JToken>(data["gifts"]);
			foreach (KeyValuePair<string, long> coupon in state.coupons)
			{
				JToken gift = data["coupons"][coupon.Key].DeepClone();
				gift["time"] = coupon.Value;
				gifts.Add(gift);
			}
			gifts.RemoveAll(gift => state.consumedGifts.Contains((int)gift["sn"]));
			return gifts;
		}

		void SeltariaSDKNativeLibrary.GetGifts(CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "not logged in");
				return;
			}
			Answer(success, new { gifts = Gifts(state) });
		}

		void SeltariaSDKNativeLibrary.ConsumeGift(int giftSN, CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0 || !Gifts(state).Exists(gift => (int)gift["sn"] == giftSN))
			{
				Fail(failure, -126, "no such gift");
				return;
			}
			state.consumedGifts.Add(giftSN);
			Save(state);
			Answer(success, new { });
		}

		// a listed coupon redeems once, into a gift; any other is refused
		void SeltariaSDKNativeLibrary.UseCoupon(string coupon, CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, -124, "not logged in");
				return;
			}
			if (coupon == null || data["coupons"][coupon] == null || state.coupons.ContainsKey(coupon))
			{
				Fail(failure, -127, "invalid or used coupon");
				return;
			}
			state.coupons[coupon] = NowMs();
			Save(state);
			Answer(success, new { });
		}

		#endregion

		#region cash

		private JToken Product(string pid)
		{
			foreach (JToken product in data["products"])
			{
				if ((string)product["pid"] == pid)
				{
					return product;
				}
			}
			return null;
		}

		void SeltariaSDKNativeLibrary.GetCashProducts(CSCallback success, CSCallback failure)
		{
			State state = Load();
			if (state.loginUid == 0)
			{
				Fail(failure, "-124", "not logged in");
				return;
			}
			JArray products = new JArray();
			foreach (JToken product in data["products"])
			{
				JToken p = product.DeepClone();
				int count;
				state.purchases.TryGetValue((string)p["pid"], out count);
				p["purchase_count"] = count;
				products.Add(p);
			}
			Answer(success, new { products = products });
		}

		void SeltariaSDKNativeLibrary.SetPurchaseCashCallback(CSCallback success)
		{
			purchaseCashCallback = success;
		}

		// unpaid unless a test set payPurchases: then the cash is added and the result goes to the purchase-cash callback
		void SeltariaSDKNativeLibrary.PurchaseCashProduct(string pid, CSCallback failure)
		{
			State state = Load();
			JToken product = Product(pid);
			if (state.loginUid == 0)
			{
				Fail(failure, "-124", "not logged in");
				return;
			}
			if (product == null)
			{
				Fail(failure, "-211", "unknown product");
				return;
			}
			if (!payPurchases || purchaseCashCallback == null)
			{
				Fail(failure, "-211", "payment not completed");
				return;
			}
			int paidDiff = (int)product["paid"];
			int bonusDiff = (int)product["bonus"];
			int count;
			state.purchases.TryGetValue(pid, out count);
			state.purchases[pid] = count + 1;
			state.paid += paidDiff;
			state.bonus += bonusDiff;
			Save(state);
			Answer(purchaseCashCallback.Value, new
			{
				hasSuccess = true,
				otherInfos = new { paid = state.paid, bonus = state.bonus, free = 0, paid_diff = paidDiff, bonus_diff = bonusDiff, free_diff = 0, product_id = pid, tid = Guid.NewGuid().ToString("N") }
			});
		}

		#endregion

		#region terms

		void SeltariaSDKNativeLibrary.CheckTerms(CSCallback success, CSCallback failure)
		{
			Answer(success, data["terms"]);
		}

		bool SeltariaSDKNativeLibrary.AgreeTerms()
		{
			State state = Load();
			state.termsAgreed = true;
			Save(state);
			return true;
		}

		bool SeltariaSDKNativeLibrary.IsTermsAgreed()
		{
			return Load().termsAgreed;
		}

		#endregion

		#region push, notice, browser

		private static void SetPush(bool enabled)
		{
			State state = Load();
			state.pushEnabled = enabled;
			Save(state);
		}

		private static void SetNightPush(bool allowed)
		{
			State state = Load();
			state.nightPushAllowed = allowed;
			Save(state);
		}

		bool SeltariaSDKNativeLibrary.IsEnablePushService()
		{
			return Load().pushEnabled;
		}

		void SeltariaSDKNativeLibrary.EnablePushService()
		{
			SetPush(true);
		}

		void SeltariaSDKNativeLibrary.DisablePushService()
		{
			SetPush(false);
		}

		void SeltariaSDKNativeLibrary.SetPushArrivedCallback(CSCallback callback)
		{
			pushArrivedCallback = callback;
		}

		bool SeltariaSDKNativeLibrary.IsAllowedNightPush()
		{
			return Load().nightPushAllowed;
		}

		void SeltariaSDKNativeLibrary.AllowNightPush()
		{
			SetNightPush(true);
		}

		void SeltariaSDKNativeLibrary.DisallowNightPush()
		{
			SetNightPush(false);
		}

		bool SeltariaSDKNativeLibrary.ShowNoticeView(string placement, bool ignoreFrequency)
		{
			// the SDK's notice view is native UI, not here: nothing is shown
			return false;
		}

		void SeltariaSDKNativeLibrary.OpenWebBrowser(string url)
		{
			Application.OpenURL(url);
		}

		#endregion

		#region kakao

		private bool KakaoLoggedIn()
		{
			return kakaoReady && Load().loginType == AuthType.kakao;
		}

		bool SeltariaSDKNativeLibrary.InitKakao(string clientID, string clientSecret)
		{
			kakaoReady = true;
			return true;
		}

		bool SeltariaSDKNativeLibrary.InitKakao_v3(string clientID, string clientSecret)
		{
			kakaoReady = true;
			return true;
		}

		void SeltariaSDKNativeLibrary.GetKakaoFriends(CSCallback success, CSCallback failure)
		{
			if (!KakaoLoggedIn())
			{
				Fail(failure, -124, "not logged in with Kakao");
				return;
			}
			Answer(success, new { appFriends = data["kakaoFriends"]["app"], nonAppFriends = data["kakaoFriends"]["nonApp"] });
		}

		// rooms come a page a call: the one page, then an empty page that ends the list
		void SeltariaSDKNativeLibrary.GetKakaoChatRooms(CSCallback success, CSCallback failure)
		{
			if (!KakaoLoggedIn())
			{
				Fail(failure, -124, "not logged in with Kakao");
				return;
			}
			Answer(success, new { chatRooms = chatRoomsServed ? new JArray() : data["kakaoChatRooms"] });
			chatRoomsServed = !chatRoomsServed;
		}

		private static bool Lists(JToken list, string key, string value)
		{
			foreach (JToken item in list)
			{
				if ((string)item[key] == value)
				{
					return true;
				}
			}
			return false;
		}

		void SeltariaSDKNativeLibrary.SendKakaoMessageToChatRoom(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure)
		{
			if (!KakaoLoggedIn() || !Lists(data["kakaoChatRooms"], "chatId", receiver))
			{
				Fail(failure, -128, "no such chat room");
				return;
			}
			Answer(success, new { });
		}

		void SeltariaSDKNativeLibrary.SendKakaoLinkMessage(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure)
		{
			if (!KakaoLoggedIn() || !(Lists(data["kakaoFriends"]["app"], "user_id", receiver) || Lists(data["kakaoFriends"]["nonApp"], "user_id", receiver)))
			{
				Fail(failure, -128, "no such friend");
				return;
			}
			Answer(success, new { });
		}

		void SeltariaSDKNativeLibrary.ShowKakaoMessageBlockDialog(CSCallback success, CSCallback failure)
		{
			if (!KakaoLoggedIn())
			{
				Fail(failure, -124, "not logged in with Kakao");
				return;
			}
			Answer(success, new { });
		}

		#endregion
	}
}
