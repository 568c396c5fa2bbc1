/*
 * Routes the Kakao calls to the native library that the SDK shares. The init calls return the
 * native result directly. The asynchronous calls go through SeltariaSDK.Call: a success lambda
 * reads the named fields from the parsed reply, and Failure turns the error fields into the
 * caller's failure arguments. Each call's callback pair is dropped once one of them answers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Seltaria.Callback.Kakao;
using Seltaria.Internal;

namespace Seltaria
{
	public partial class SeltariaSDK
	{
		public class KakaoPlatform
		{
			public class LinkMessageMetainfo
			{
				public string ImagePath;
				public Dictionary<string, string> Tag;
			}

			/// <summary>
			/// The same instance that SeltariaSDK built for the current platform.
			/// </summary>
			private readonly SeltariaSDKNativeLibrary native;

			internal KakaoPlatform(SeltariaSDKNativeLibrary native)
			{
				this.native = native;
			}

			public bool InitKakao(string clientID, string clientSecret)
			{
				return native.InitKakao(clientID, clientSecret);
			}

			public bool InitKakao_v3(string clientID, string clientSecret)
			{
				return native.InitKakao_v3(clientID, clientSecret);
			}

			public void GetFriends(OnGetKakaoFriendsSuccess onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
			{
				// Parse turns JSON arrays into List<object>, so both keys must hold arrays.
				Call((s, f) => native.GetKakaoFriends(s, f),
					args => onSuccess((List<object>)args["appFriends"], (List<object>)args["nonAppFriends"]),
					Failure(OnFailure));
			}

			public void GetChatRooms(OnGetKakaoChatRoomsSuccess onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
			{
				Call((s, f) => native.GetKakaoChatRooms(s, f), args => onSuccess((List<object>)args["chatRooms"]), Failure(OnFailure));
			}

			public void SendKakaoLinkMessage(string receiver, string templateId, LinkMessageMetainfo metainfo, OnSendKakaoLinkMessageSuccess onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
			{
				// The metainfo object goes to the native library as JSON text, or as null when
				// none is given.
				Call((s, f) => native.SendKakaoLinkMessage(receiver, templateId, ToJson(metainfo), s, f), args => onSuccess(), Failure(OnFailure));
			}

			public void sendKakaoMessageToChatRoom(string receiver, string templateId, LinkMessageMetainfo metainfo, OnSendKakaoMessageToChatRoomSuccess onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
			{
				Call((s, f) => native.SendKakaoMessageToChatRoom(receiver, templateId, ToJson(metainfo), s, f), args => onSuccess(), Failure(OnFailure));
			}

			public void ShowKakaoMessageBlockDialog(OnShowKakaoMessageBlockDialog onSuccess, Action<int, string, Dictionary<string, object>> OnFailure)
			{
				Call((s, f) => native.ShowKakaoMessageBlockDialog(s, f), args => onSuccess(), Failure(OnFailure));
			}

			private static string ToJson(LinkMessageMetainfo metainfo)
			{
				// A null metainfo stays null instead of becoming the string "null".
				return metainfo == null ? null : JsonConvert.SerializeObject(metainfo);
			}
		}
	}
}
