/*
 * Wraps the Kakao side of the SDK for the game: it lists friends who also play, lists group chat
 * rooms, and sends invites, messages, image messages and group messages. Both lists are cached per
 * instance for 60 minutes, and each refresh replaces the cached list's contents. Every send first
 * asks GameData.KakaoSendQuota whether it may go ahead, and shows a message box instead of calling
 * the SDK when refused. SDK send failures all pass through OnSDKFailure, which reports the error
 * and then hands the message to the caller's fail callback.
 */
using System.Collections;
using UnityEngine;
using static Seltaria.SeltariaSDK.KakaoPlatform;
using System.Collections.Generic;
using Seltaria;
using Seltaria.Callback.Kakao;
using static Seltaria.SeltariaSDK;
using System;

public class SNSProvider
{
    /// <summary>
    /// One chat room as parsed by _InnnerGetKakaoGroupChatRooms from the SDK's "chatId", "title",
    /// "memberCount" and optional "imageUrl" keys; imgUrl stays null when the key is absent.
    /// </summary>
    public class CKakaoChatRoom 
    {
        public string roomId;
        public int cnt;
        public string title;
        public string imgUrl;
    }

    /// <summary>
    /// Time of the last successful played-friends conversion, compared with Util.SyncUtcNow to
    /// decide whether convertedPlayedContacts is still fresh.
    /// </summary>
    DateTime lastPlayedContactsConverted;
    List<CKakaoFriend> convertedPlayedContacts = new List<CKakaoFriend>();
    /// <summary>
    /// Cache lifetime in minutes, shared by both the played-friends cache and the group-room cache.
    /// </summary>
    readonly int kakaoFriendsCacheDurationMin = 60;
    DateTime lastGroupChatGetDtm;
    List<CKakaoChatRoom> kakaoGroupRooms = new List<CKakaoChatRoom>();
    static Action bil;

    public SNSProvider()
    {        
    }

    public void GetPlayedKakaoFriends(Action<List<CKakaoFriend>> callback)
    {
        // 전에 공개된 캐시된 값이 있다면 캐시로 리턴한다.
        DateTime nowUTC = Util.SyncUtcNow;
        // Entry made 59 minutes ago returns the cache; at 60 minutes the strict less-than fails
        // and the list is rebuilt.
        if (lastPlayedContactsConverted.IsNull() == false )
        {
            if( (nowUTC - lastPlayedContactsConverted ).TotalMinutes < kakaoFriendsCacheDurationMin)
            {
                // Caller receives the cache list itself, so a later refresh that clears and
                // refills it changes what the caller holds.
                callback.CallIfNotNull( convertedPlayedContacts);
                return;
            }
        }

        List<CKakaoFriend> convertedFriends = new List<CKakaoFriend>();

        // Account ids of all Kakao contacts are sent to the game server, which returns only those
        // that have game data.
        List<AuthProvider.Contact> contacts = PhoneInterface.authProvider.contacts;
        List<string> friendsIds = new List<string>();
        for (int i = 0; i < contacts.Count; ++i)
            friendsIds.Add(contacts[i].GetAccountId() );

        GameData.GetFriendsByIds(friendsIds, (friends) =>
        {
            for (int i = 0; i < friends.Count; i++)
            {
                // Each returned friend is matched back to its contact so Kakao fields (photo,
                // name, id, block state) are merged with game fields.
                AuthProvider.Contact contact = PhoneInterface.authProvider.GetContactByAccountId(friends[i].id);
                if (contact == AuthProvider.NullContact)
                    continue;
                CFriend friend = friends[i];
                CKakaoFriend kfriend = new CKakaoFriend();
                kfriend.id = contact.GetAccountId();
                kfriend.name = friend.name;
                kfriend.photoUrl = contact.photoURL;
                kfriend.kakaoName = contact.name;
                kfriend.kakaoId = contact.kakaoId;
                kfriend.exp = friend.exp;
                // Every entry built here came back from the server for a contact, so it is marked
                // as played.
                kfriend.played = true;
                kfriend.stageNumMap = friend.stageNumMap;
                kfriend.kUrl = friend.kUrl;
                kfriend.aUrl = friend.aUrl;
                kfriend.kpicSts = friend.kpicSts;
                kfriend.messageBlocked = contact.messageBlocked;
                convertedFriends.Add(kfriend);
            }
            // Cache and timestamp are updated only inside the server callback, so a request that
            // never answers leaves the old cache and time untouched.
            convertedPlayedContacts.Clear();
            convertedPlayedContacts.AddRange(convertedFriends);
            lastPlayedContactsConverted = Util.SyncUtcNow;
            callback.CallIfNotNull( convertedFriends);
        });
    }

    public void GetKakaoGroupChatRooms(Action<List<CKakaoChatRoom>> callback)
    {
        // Coroutine runs on the global singleton so the request keeps going regardless of the
        // caller's lifetime.
        GlobalSingleton.instance.StartCoroutine(_GetKakaoGroupChatRooms(callback));
    }

    IEnumerator _GetKakaoGroupChatRooms(Action<List<CKakaoChatRoom>> callback)
    {
        // 전에 공개된 캐시된 값이 있다면 캐시로 리턴한다.
        DateTime utcNow = Util.SyncUtcNow;
        if (lastGroupChatGetDtm.IsNull() == false )
        {
            if( (utcNow - lastGroupChatGetDtm ).TotalMinutes < kakaoFriendsCacheDurationMin)
            {
                callback.CallIfNotNull( kakaoGroupRooms);
                yield break;
            }
        }
        
        List<CKakaoChatRoom> reqRet = new List<CKakaoChatRoom>();
        // Requests are repeated, appending each batch, until one times out, fails or returns an
        // empty list, with at most 1000 rounds.
        for (int trial = 0; trial < 1000; ++trial)
        {
            float reqSTartTm = Time.realtimeSinceStartup;
            var req = _InnnerGetKakaoGroupChatRooms();

            // Waits one frame at a time for up to 10 seconds of real time per request.
            while (req.isDone == false && reqSTartTm + 10 > Time.realtimeSinceStartup)
            {
                yield return 0;
            }
            if ( req.isDone == false) // 실패
                break;

            // Failure handler sets the result to null, so an SDK error ends the loop here as well
            // as an empty page.
            if ( req.asset.IsNullOrEmpty())
                break;

            reqRet.AddRange(req.asset);
        }

        // Whatever was gathered, even an empty list after a first-round timeout, replaces the
        // cache and restarts the 60-minute window.
        kakaoGroupRooms.Clear();
        kakaoGroupRooms.AddRange(reqRet);
        lastGroupChatGetDtm = Util.SyncUtcNow;
        callback.CallIfNotNull( reqRet);
    }

    /// <summary>
    /// Returns at once; the AsyncRequest is completed later by whichever SDK callback fires.
    /// </summary>
    AsyncRequest<List<CKakaoChatRoom>> _InnnerGetKakaoGroupChatRooms()
    {
        AsyncRequest<List<CKakaoChatRoom>> ar = new AsyncRequest<List<CKakaoChatRoom>>();

        List<CKakaoChatRoom> retList = new List<CKakaoChatRoom>();        
        Seltaria.SeltariaSDK.Instance.Kakao.GetChatRooms(
            onSuccess: (chatRooms) =>
            {
                for (int i = 0; i < chatRooms.Count; ++i)
                {
                    // Each room arrives as a boxed dictionary; casts throw if a required key is
                    // missing or has another type.
                    var r = (Dictionary<string, object> )chatRooms[i];
                    CKakaoChatRoom chatRoom = new CKakaoChatRoom();
                    chatRoom.roomId = (string)r["chatId"];
                    chatRoom.title = (string)r["title"];
                    chatRoom.cnt = AuthProvider.GetIntFromObject(r["memberCount"]);
                    if( r.ContainsKey("imageUrl") )
                        chatRoom.imgUrl = (string)r["imageUrl"];
                    retList.Add(chatRoom);
                }       
                ar.Set( true, retList);         
            },
            OnFailure: (errorCode, errorMsg, otherInfos) =>
            {
                // Request is marked done before error reporting so the polling coroutine stops
                // waiting.
                ar.Set( true, null);

                // 존재하지 않는 오픈 채팅방은 무시한다.
                if (otherInfos.ContainsKey("status") &&
                        (int)otherInfos["status"] == 4000)
                {
                    return;
                }
                AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos, true, delegate () {} );            
            }); 
        return ar;   
    }

    public void SendInvite( string kakaoId, Action inviteInviteCompleteCallback = null, Action<string> inviteInviteFailCallback = null )
    {
        string cantSendReason = null;
        // Invite quota is checked per kakaoId; when refused, cantSendReason holds the text shown
        // to the user.
        bool isAbleToSend = GameData.KakaoSendQuota.CanSendKakaoMsg( 
            CKakaoSendQuota.KakaoMsgType.Invite, kakaoId, out cantSendReason);

        if( isAbleToSend == false )
        {            
            UI.ShowMessageBoxST(
                cantSendReason, 
                null, 
                false, 
                null, 
                ( forCloseCallback) => 
                {
                    // Fail callback runs only after the user closes the message box, not when the
                    // quota check fails.
                    inviteInviteFailCallback.CallIfNotNull(cantSendReason);
                }, 
                false);
            return;
        }

        // Invites use the invite template and no meta info.
        Seltaria.SeltariaSDK.Instance.Kakao.SendKakaoLinkMessage(kakaoId, Def.generalDefinition.kakaoMsgTemplate.inviteTmpl, null, 
            onSuccess: () =>
            {
                inviteInviteCompleteCallback.CallIfNotNull();
            },
            OnFailure: (errorCode, errorMsg, otherInfos) 
                => OnSDKFailure(errorCode, errorMsg, otherInfos, inviteInviteFailCallback));
    }

    public void SendMessage(string kakaoId, string message, Action sendMessageCompleteCallback = null, Action<string> sendMessageFailCallback = null)
    {        
        string cantSendReason = null;
        // Plain messages count against the Msg quota, the same bucket SendImageMessage uses.
        bool isAbleToSend = GameData.KakaoSendQuota.CanSendKakaoMsg( 
            CKakaoSendQuota.KakaoMsgType.Msg, kakaoId, out cantSendReason);

        if( isAbleToSend == false )
        {            
            UI.ShowMessageBoxST(
                cantSendReason, 
                null, 
                false, 
                null, 
                ( forCloseCallback) => 
                {
                    sendMessageFailCallback.CallIfNotNull(cantSendReason);
                }, 
                false);
            return;
        }

        Seltaria.SeltariaSDK.Instance.Kakao.SendKakaoLinkMessage(kakaoId, Def.generalDefinition.kakaoMsgTemplate.normalTmpl, null, 
            onSuccess: () =>
            {
                sendMessageCompleteCallback.CallIfNotNull();
            },
            OnFailure: (errorCode, errorMsg, otherInfos) =>
                OnSDKFailure(errorCode, errorMsg, otherInfos, sendMessageFailCallback));
    }

    public void SendImageMessage(string kakaoId, string path, string shareMsgKey, Action sendMessageCompleteCallback = null, Action<string> sendMessageFailCallback = null)
    {
        string cantSendReason = null;
        bool isAbleToSend = GameData.KakaoSendQuota.CanSendKakaoMsg( 
            CKakaoSendQuota.KakaoMsgType.Msg, kakaoId, out cantSendReason);

        if( isAbleToSend == false )
        {            
            UI.ShowMessageBoxST(
                cantSendReason, 
                null, 
                false, 
                null, 
                ( forCloseCallback) => 
                {
                    sendMessageFailCallback.CallIfNotNull(cantSendReason);                    
                }, 
                false);
            return;
        }
        
        LinkMessageMetainfo metaInfo = new LinkMessageMetainfo();
        metaInfo.ImagePath = path;
        metaInfo.Tag = new Dictionary<string, string>();
        // Custom tag carries the string looked up by shareMsgKey, while the image itself goes in
        // ImagePath.
        metaInfo.Tag.Add("custom", ST.Get(shareMsgKey, null));

        Seltaria.SeltariaSDK.Instance.Kakao.SendKakaoLinkMessage(kakaoId, Def.generalDefinition.kakaoMsgTemplate.imageTmpl, metaInfo, 
            onSuccess: () =>
            {
                sendMessageCompleteCallback.CallIfNotNull();
            }, 
            OnFailure: (errorCode, errorMsg, otherInfos) => 
                OnSDKFailure(errorCode, errorMsg, otherInfos, sendMessageFailCallback));
    }
    
    public void SendGroupMessage(string roomId, string pictorialUrl, Action sendMessageCompleteCallback = null, Action<string> sendMessageFailCallback = null )
    {
        string cantSendReason = null;
        // Group sends are limited per roomId under the Group quota type rather than per friend.
        bool isAbleToSend = GameData.KakaoSendQuota.CanSendKakaoMsg( 
            CKakaoSendQuota.KakaoMsgType.Group, roomId, out cantSendReason);

        if( isAbleToSend == false )
        {            
            UI.ShowMessageBoxST(
                cantSendReason, 
                null, 
                false, 
                null, 
                ( forCloseCallback) => 
                {
                    sendMessageFailCallback.CallIfNotNull(cantSendReason);                    
                }, 
                false);
            return;
        }

        LinkMessageMetainfo metaInfo = new LinkMessageMetainfo();
        metaInfo.Tag = new Dictionary<string, string>();
        // Group template receives the pictorial URL through the "custom" tag.
        metaInfo.Tag.Add("custom", pictorialUrl);

        Seltaria.SeltariaSDK.Instance.Kakao.sendKakaoMessageToChatRoom( roomId, Def.generalDefinition.kakaoMsgTemplate.groupTmpl, metaInfo, 
            onSuccess: () =>
            {
                sendMessageCompleteCallback.CallIfNotNull();
            }, 
            OnFailure: (errorCode, errorMsg, otherInfos) => 
                OnSDKFailure(errorCode, errorMsg, otherInfos, sendMessageFailCallback));
    }
    
    private void OnSDKFailure(int errorCode, string errorMsg, Dictionary<string, object> otherInfos, Action<string> callback)
    {
        // Values in otherInfos take precedence: with a "status" entry of 403 and no "message"
        // entry, status becomes 403 and message stays errorMsg.
        int status = otherInfos.ContainsKey("status") ? AuthProvider.GetIntFromObject(otherInfos["status"]) : errorCode;
        string message = otherInfos.ContainsKey("message") ? (string)otherInfos["message"] : errorMsg;

        AuthProvider.OnSDKFailure(status, message, otherInfos, true, delegate () {} );            

        // Caller is told after AuthProvider has handled the error, and receives the same message
        // text that was reported.
        callback.CallIfNotNull(message);
    }
}
