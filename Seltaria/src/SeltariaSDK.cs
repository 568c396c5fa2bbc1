/*
 * The singleton is built lazily and picks a native library by platform. An asynchronous call
 * stores its handler under a new id in a static table. It then hands the native library CSCallback
 * structs that carry the id and one shared static delegate. Each frame a pump component asks the
 * native library to run queued answers. OnNativeCallback parses each answer's JSON into
 * dictionaries and lists and finds the handler by id. Call and Once handlers are removed when they
 * first answer. Keep handlers stay in place until their slot is reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltaria.Callback;
using Seltaria.Internal;
using UnityEngine;

namespace Seltaria
{
	// The SDK as the game calls it: hands each call to the native library and turns its JSON answers into the callers' values.
	public partial class SeltariaSDK
	{
		private static SeltariaSDK instance;
		private static CallbackPump pump;

		public static SeltariaSDK Instance
		{
			get
			{
				// instance is set before the pump exists, so the pump's Update always has an SDK
				// to reach.
				if (instance == null)
				{
					instance = new SeltariaSDK();
				}
				// Unity's null check is also true for a destroyed component, so a lost pump is
				// recreated. DontDestroyOnLoad keeps it across scene loads.
				if (pump == null)
				{
					GameObject go = new GameObject("SeltariaSDK");
					UnityEngine.Object.DontDestroyOnLoad(go);
					pump = go.AddComponent<CallbackPump>();
				}
				return instance;
			}
		}

		// the native library answers queued callbacks when asked, once a frame
		private class CallbackPump : MonoBehaviour
		{
			void Update()
			{
				// Queued native answers run here, inside this Update, so every handler runs during
				// the frame update.
				instance.native.UpdateCallback();
			}
		}

		private readonly SeltariaSDKNativeLibrary native;
		private readonly KakaoPlatform kakao;

		private SeltariaSDK()
		{
			// Android loads the shared library and iOS the static one. Any other platform, such as
			// the editor, gets SeltariaSDKNativeLibraryStandIn.
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					native = new SeltariaSDKNativeLibraryShared();
					break;
				case RuntimePlatform.IPhonePlayer:
					native = new SeltariaSDKNativeLibraryStatic();
					break;
				default:
					native = new SeltariaSDKNativeLibraryStandIn();
					break;
			}
			// The Kakao calls use the same native object.
			kakao = new KakaoPlatform(native);
		}

		public KakaoPlatform Kakao
		{
			get { return kakao; }
		}

		#region callbacks

		/// <summary>
		/// Answers are found by id. Call, Once and Keep add entries, and the handlers remove their
		/// own.
		/// </summary>
		private static readonly Dictionary<int, NativeDelegate> handlers = new Dictionary<int, NativeDelegate>();
		// held here so the delegate handed to native code is never collected
		private static readonly NativeRawDelegate onNativeCallback = OnNativeCallback;
		/// <summary>
		/// Pre-incremented, so the first id is 1. Slots that still hold 0 therefore name no
		/// handler.
		/// </summary>
		private static int lastId;
		/// <summary>
		/// The id of the purchase result callback currently registered through Keep.
		/// </summary>
		private static int purchaseCashId;
		private static int pushArrivedId;

		/// <summary>
		/// An id with no handler, such as the second answer of a pair that was already dropped, is
		/// ignored. A null string pointer reaches Parse as null and becomes an empty dictionary.
		/// </summary>
		private static void OnNativeCallback(int id, IntPtr jsonString)
		{
			NativeDelegate handler;
			if (handlers.TryGetValue(id, out handler))
			{
				handler(Parse(Marshal.PtrToStringUTF8(jsonString)));
			}
		}

		// a success/failure pair answered once: whichever comes, both are dropped
		private static void Call(Action<CSCallback, CSCallback> call, NativeDelegate onSuccess, NativeDelegate onFailure)
		{
			// Takes two consecutive ids: with lastId at 4, success is 5 and failure is 6.
			int successId = ++lastId;
			int failureId = ++lastId;
			handlers[successId] = args =>
			{
				// Whichever side answers removes both entries before running, so a later answer
				// for the other id finds nothing.
				handlers.Remove(successId);
				handlers.Remove(failureId);
				onSuccess(args);
			};
			handlers[failureId] = args =>
			{
				handlers.Remove(successId);
				handlers.Remove(failureId);
				onFailure(args);
			};
			// Both structs carry the same static delegate, and only the id tells success from
			// failure.
			call(new CSCallback(successId, onNativeCallback), new CSCallback(failureId, onNativeCallback));
		}

		/// <summary>
		/// Registers one handler that is removed on its first answer, for calls that take a single
		/// callback.
		/// </summary>
		private static CSCallback Once(NativeDelegate handler)
		{
			int id = ++lastId;
			handlers[id] = args =>
			{
				handlers.Remove(id);
				handler(args);
			};
			return new CSCallback(id, onNativeCallback);
		}

		// a callback that stays, replacing the one held in slot
		private static CSCallback Keep(ref int slot, NativeDelegate handler)
		{
			// Drops the previous handler in this slot. For example, a slot holding 7 is removed
			// and 9 takes its place, and answers that still arrive for 7 are ignored.
			handlers.Remove(slot);
			slot = ++lastId;
			handlers[slot] = handler;
			return new CSCallback(slot, onNativeCallback);
		}

		private static NativeDelegate Failure(Action<int, string, Dictionary<string, object>> onFailure)
		{
			// Convert.ToInt32 accepts a code parsed as int, long, double or numeric string.
			return args => onFailure(Convert.ToInt32(args["errorCode"]), (string)args["errorMsg"], OtherInfos(args));
		}

		private static NativeDelegate PaymentFailure(OnPaymentFailure onFailure)
		{
			// Payment codes are passed on as text, whether they arrived as numbers or strings.
			return args => onFailure(Convert.ToString(args["errorCode"]), (string)args["errorMsg"], OtherInfos(args));
		}

		private static NativeDelegate LoginSuccess(Action<int, int, string, Dictionary<string, object>> onSuccess)
		{
			// uid and timestamp must fit in int. Parse boxes larger integers as long, and unboxing
			// a long as int fails.
			return args => onSuccess((int)args["uid"], (int)args["timestamp"], (string)args["authToken"], OtherInfos(args));
		}

		private static Dictionary<string, object> OtherInfos(Dictionary<string, object> args)
		{
			object infos;
			// If otherInfos is missing or null, an empty dictionary is returned instead of null.
			return args.TryGetValue("otherInfos", out infos) && infos != null ? (Dictionary<string, object>)infos : new Dictionary<string, object>();
		}

		// JSON objects become Dictionary<string, object>, arrays List<object>, integers int (long when too large)
		private static Dictionary<string, object> Parse(string json)
		{
			// A null or empty answer still gives handlers a dictionary.
			if (string.IsNullOrEmpty(json))
			{
				return new Dictionary<string, object>();
			}
			// Turning off date parsing keeps date-like text as String tokens, so the default case
			// returns it unchanged.
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
			{
				// The top-level JSON value must be an object, or this cast fails.
				return (Dictionary<string, object>)ToObject(JToken.ReadFrom(reader));
			}
		}

		private static object ToObject(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dic = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dic[property.Name] = ToObject(property.Value);
					}
					return dic;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken item in token)
					{
						list.Add(ToObject(item));
					}
					return list;
				case JTokenType.Integer:
					long value = (long)token;
					// Integers that fit in int are boxed as int: 5 becomes an int, and 3000000000
					// stays a long.
					return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
					return null;
				default:
					// Strings, and any other token type, are returned through the string
					// conversion.
					return (string)token;
			}
		}

		#endregion

		public bool InitSDK()
		{
			return native.InitSDK();
		}

		public void SetTestMode()
		{
			native.SetTestMode();
		}

		public void GameLaunched()
		{
			native.GameLaunched();
		}

		public void GetVersionInfo(Action<bool, string, Dictionary<string, object>> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.GetVersionInfo(s, f),
				args => onSuccess((bool)args["isMaintenance"], (string)args["maintenanceMsg"], (Dictionary<string, object>)args["versionInfo"]),
				Failure(OnFailure));
		}

		#region login

		public bool IsEnableAutoLogin
		{
			get { return native.IsEnableAutoLogin(); }
		}

		public void TryAutoLogin(Action<int, int, string, Dictionary<string, object>> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.TryAutoLogin(s, f), LoginSuccess(onSuccess), Failure(OnFailure));
		}

		public void Login(bool enableAutoLogin, AuthInfo authInfo, Action<int, int, string, Dictionary<string, object>> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.Login(enableAutoLogin, authInfo.ToJson(), s, f), LoginSuccess(onSuccess), Failure(OnFailure));
		}

		public void LoginCancelUnregister(AuthInfo authInfo, Action<int, int, string, Dictionary<string, object>> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.LoginCancelUnregister(authInfo.ToJson(), s, f), LoginSuccess(onSuccess), Failure(OnFailure));
		}

		public void AddAuth(AuthInfo authInfo, Action onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.AddAuth(authInfo.ToJson(), s, f), args => onSuccess(), Failure(OnFailure));
		}

		public void Logout(Action onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.Logout(s, f), args => onSuccess(), Failure(OnFailure));
		}

		public bool ClearLocalLoginInfo()
		{
			return native.ClearLocalLoginInfo();
		}

		public void Unregister(string password, Action onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.Unregister(password, s, f), args => onSuccess(), Failure(OnFailure));
		}

		public void RemoveGuestInfoPermanently()
		{
			native.RemoveGuestInfoPermanently();
		}

		public void RemoveTermsPermanently()
		{
			native.RemoveTermsPermanently();
		}

		public bool IsGuest
		{
			get { return native.IsGuest(); }
		}

		public int LoggedInUserId
		{
			get { return native.GetLoggedInUserId(); }
		}

		public AuthType LoggedInAuthType
		{
			// Casts the native integer to AuthType by value: 0 is none, 1 is guest, 2 is kakao.
			get { return (AuthType)native.GetLoggedInAuthType(); }
		}

		#endregion

		#region gifts, coupons

		public void GetGifts(Action<List<object>> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.GetGifts(s, f), args => onSuccess((List<object>)args["gifts"]), Failure(OnFailure));
		}

		public void ConsumeGift(int giftSN, Action onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.ConsumeGift(giftSN, s, f), args => onSuccess(), Failure(OnFailure));
		}

		public void UseCoupon(string coupon, OnUseCouponSuccess onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.UseCoupon(coupon, s, f), args => onSuccess(), Failure(OnFailure));
		}

		#endregion

		#region cash

		public void GetCashProducts(Action<List<ProductInfo>> onSuccess, OnPaymentFailure OnFailure)
		{
			Call((s, f) => native.GetCashProducts(s, f),
				args =>
				{
					List<ProductInfo> products = new List<ProductInfo>();
					foreach (object product in (List<object>)args["products"])
					{
						products.Add(new ProductInfo((Dictionary<string, object>)product));
					}
					onSuccess(products);
				},
				PaymentFailure(OnFailure));
		}

		// a purchase's success comes here, its failure to the call's own callback
		public void SetPurchaseCashCallback(OnPurchaseCashResult callback)
		{
			// Stays registered for every purchase. Calling it again replaces the earlier callback.
			native.SetPurchaseCashCallback(Keep(ref purchaseCashId, args => callback((bool)args["hasSuccess"], OtherInfos(args))));
		}

		public void PurchaseCashProduct(string pid, OnPaymentFailure OnFailure)
		{
			// Only the failure side is registered here. A success arrives through the callback set
			// with SetPurchaseCashCallback.
			native.PurchaseCashProduct(pid, Once(PaymentFailure(OnFailure)));
		}

		#endregion

		#region terms

		public void CheckTerms(Action<string, string, string, string> onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
		{
			Call((s, f) => native.CheckTerms(s, f),
				args => onSuccess((string)args["tos"], (string)args["tosLink"], (string)args["privacy"], (string)args["privacyLink"]),
				Failure(OnFailure));
		}

		public bool AgreeTerms()
		{
			return native.AgreeTerms();
		}

		public bool TermsAgreed
		{
			get { return native.IsTermsAgreed(); }
		}

		#endregion

		#region push, notice

		public bool PushServiceEnabled
		{
			get { return native.IsEnablePushService(); }
			set
			{
				// One boolean maps to two separate native calls, for enabling and for disabling.
				if (value)
				{
					native.EnablePushService();
				}
				else
				{
					native.DisablePushService();
				}
			}
		}

		public bool AllowedNightPush
		{
			get { return native.IsAllowedNightPush(); }
			set
			{
				if (value)
				{
					native.AllowNightPush();
				}
				else
				{
					native.DisallowNightPush();
				}
			}
		}

		public void SetPushArrivedCallback(OnPushCallback callback)
		{
			// Like the purchase callback, this is kept across pushes and replaced on each call.
			native.SetPushArrivedCallback(Keep(ref pushArrivedId, args => callback((bool)args["needRefreshGiftbox"], (Dictionary<string, object>)args["pushRawData"])));
		}

		public bool ShowNoticeView(string placement, bool ignoreFrequency)
		{
			return native.ShowNoticeView(placement, ignoreFrequency);
		}

		#endregion
	}
}
