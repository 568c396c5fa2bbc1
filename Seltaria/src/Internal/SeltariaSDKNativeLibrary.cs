/*
 * Declares the operations a native library wrapper must provide: initialization, login and account
 * handling, gifts, coupons, cash purchases, terms, push settings, notices and Kakao features.
 * Asynchronous operations take a success callback and a failure callback instead of returning
 * values. State queries return bool or int directly. A purchase's success handler is registered
 * once through a setter, not passed with each purchase call.
 */
using Seltaria.Internal;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Seltaria.Internal
{
    internal interface SeltariaSDKNativeLibrary
    {
        void UpdateCallback();



        bool InitSDK();

        void SetTestMode();

        void GameLaunched();

        void GetVersionInfo(CSCallback success, CSCallback failure);

        void TryAutoLogin(CSCallback success, CSCallback failure);

        /// <summary>
        /// The attribute asks for one-byte boolean marshaling instead of the default four-byte
        /// form.
        /// </summary>
        void Login([MarshalAs(UnmanagedType.I1)] bool enableAutoLogin, string auth, CSCallback success, CSCallback failure);

        void LoginCancelUnregister(string auth, CSCallback success, CSCallback failure);

        void AddAuth(string auth, CSCallback success, CSCallback failure);

        void Logout(CSCallback success, CSCallback failure);

        bool ClearLocalLoginInfo();

        void Unregister(string password, CSCallback success, CSCallback failure);

        void RemoveGuestInfoPermanently();

        void RemoveTermsPermanently();

        bool IsGuest();

        bool IsEnableAutoLogin();

        /// <summary>
        /// The user id and auth type come back as raw ints, and no enum is declared for them here.
        /// </summary>
        int GetLoggedInUserId();

        int GetLoggedInAuthType();


        void GetGifts(CSCallback success, CSCallback failure);

        void ConsumeGift(int giftSN, CSCallback success, CSCallback failure);



        void UseCoupon(string coupon, CSCallback success, CSCallback failure);



        void GetCashProducts(CSCallback success, CSCallback failure);

        /// <summary>
        /// PurchaseCashProduct takes only a failure callback, so the success callback is supplied
        /// separately through this setter.
        /// </summary>
        void SetPurchaseCashCallback(CSCallback success);

        void PurchaseCashProduct(string pid, CSCallback failure);



        void CheckTerms(CSCallback success, CSCallback failure);

        bool AgreeTerms();

        bool IsTermsAgreed();



        bool IsEnablePushService();

        void EnablePushService();

        void DisablePushService();



        /// <summary>
        /// Push arrivals use one registered callback instead of a success and failure pair.
        /// </summary>
        void SetPushArrivedCallback(CSCallback callback);

        bool IsAllowedNightPush();

        void AllowNightPush();

        void DisallowNightPush();


        bool ShowNoticeView(string placement, bool ignoreFrequency);

        void OpenWebBrowser(string url);


        bool InitKakao(string clientID, string clientSecret);

        bool InitKakao_v3(string clientID, string clientSecret);

        void GetKakaoFriends(CSCallback success, CSCallback failure);

        void GetKakaoChatRooms(CSCallback success, CSCallback failure);

        void SendKakaoMessageToChatRoom(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure);

        void SendKakaoLinkMessage(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure);

        void ShowKakaoMessageBlockDialog(CSCallback success, CSCallback failure);


    }
}
