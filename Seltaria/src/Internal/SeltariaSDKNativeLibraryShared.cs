/*
 * Gives managed code access to the native "patisdk" library by forwarding each call, unchanged, to
 * a matching C export. Nested NativeMethods holds the P/Invoke declarations, and each public
 * method of the outer class calls exactly one of them with its arguments in the same order. No
 * state is kept on the managed side, so all login, gift, cash, terms, push, notice, browser and
 * Kakao state lives in the native library. Asynchronous results return through CSCallback
 * delegates that native code invokes later; calls with a bool or int return are answered directly.
 */
using System.Runtime.InteropServices;

namespace Seltaria.Internal
{
    /// <summary>
    /// Concrete SeltariaSDKNativeLibrary whose wrappers do no validation or translation, so a null
    /// string or delegate reaches the native side as a null pointer.
    /// </summary>
    internal class SeltariaSDKNativeLibraryShared : SeltariaSDKNativeLibrary
    {
        /// <summary>
        /// The runtime resolves "patisdk" on the first call to any of these externs; if the library
        /// cannot be loaded that call throws DllNotFoundException, and a missing export throws
        /// EntryPointNotFoundException.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Every import uses Cdecl, so the caller pops the arguments; the native exports must
            /// use the same convention or the stack is left unbalanced after the call.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_updateCallback();

            /// <summary>
            /// A C bool is one byte, but the marshaller's default for bool is a four-byte Win32
            /// BOOL; the I1 return attribute makes it read only the single byte the native side
            /// writes.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_initSDK();

            /// <summary>
            /// No return value or callback is declared, so managed code gets no confirmation that
            /// test mode took effect.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_setTestMode();

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_gameLaunched();

            /// <summary>
            /// The success and failure delegates are marshalled to native function pointers, and
            /// the marshaller keeps them alive only for the length of this call, so the caller must
            /// hold a reference for as long as native code may still invoke them.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_getVersionInfo(CSCallback success, CSCallback failure);

            // [Login]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_tryAutoLogin(CSCallback success, CSCallback failure);

            /// <summary>
            /// enableAutoLogin is also marshalled as a one-byte value so the native side receives
            /// exactly 0 or 1 in a C-sized bool.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_login([MarshalAs(UnmanagedType.I1)] bool enableAutoLogin, string auth, CSCallback success, CSCallback failure);

            /// <summary>
            /// A managed string parameter is copied into a temporary native buffer that is freed
            /// when the call returns, so native code that keeps auth must copy it first.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_loginCancelUnregister(string auth, CSCallback success, CSCallback failure);

            /// <summary>
            /// Same shape as login without the auto-login flag: one auth string plus a success and
            /// a failure delegate.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_addAuth(string auth, CSCallback success, CSCallback failure);

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_logout(CSCallback success, CSCallback failure);

            /// <summary>
            /// Reports its outcome through the one-byte return value instead of callbacks, so it
            /// finishes before returning.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_clearLocalLoginInfo();

            /// <summary>
            /// The password is marshalled like any other string and sits in managed memory as an
            /// immutable string until the garbage collector reclaims it.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_unregister(string password, CSCallback success, CSCallback failure);

            /// <summary>
            /// Void and callback-free, so nothing in this layer reports whether the removal worked.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_removeGuestInfoPermanently();

            // [Terms]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_removeTermsPermanently();

            /// <summary>
            /// Queried on the calling thread; the answer reflects whatever login state the native
            /// library holds right now.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_isGuest();

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_isEnableAutoLogin();

            /// <summary>
            /// The int comes straight from native code; what a given value such as 0 or a negative
            /// number means is set on the native side, not here.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int _patiunity_getLoggedInUserId();

            /// <summary>
            /// Returns a raw int code with no enum mapping in this class.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int _patiunity_getLoggedInAuthType();

            // [Gift]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_getGifts(CSCallback success, CSCallback failure);

            /// <summary>
            /// giftSN is passed by value as a 32-bit int, so no conversion happens for any value.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_consumeGift(int giftSN, CSCallback success, CSCallback failure);

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_useCoupon(string coupon, CSCallback success, CSCallback failure);

            // [Seltaria Cash]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_getCashProducts(CSCallback success, CSCallback failure);

            /// <summary>
            /// This is the only success delegate in the cash group, because purchaseCashProduct
            /// takes just a failure callback; the native side keeps it beyond the call, so the
            /// caller must keep the delegate referenced.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_setPurchaseCashCallback(CSCallback success);

            /// <summary>
            /// Takes only a failure delegate; success is delivered through the delegate set by
            /// _patiunity_setPurchaseCashCallback.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_purchaseCashProduct(string pid, CSCallback failure);

            // ● 약관 관리 관련
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_checkTerms(CSCallback success, CSCallback failure);

            /// <summary>
            /// Returns the one-byte result immediately rather than through callbacks.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_agreeTerms();

            /// <summary>
            /// One-byte bool, read the same way as the other I1 returns.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_isTermsAgreed();

            // [Noti]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_isEnablePushService();

            /// <summary>
            /// Enable and disable take no arguments and return nothing, so callers read the current
            /// state back through _patiunity_isEnablePushService.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_enablePushService();

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_disablePushService();

            /// <summary>
            /// The native side stores this delegate to call when a push arrives, so it must stay
            /// referenced on the managed side for as long as it is registered.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_setPushArrivedCallback(CSCallback callback);

            /// <summary>
            /// The night-push flag is read and changed through three separate calls, mirroring the
            /// push-service trio above.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_isAllowedNightPush();

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_allowNightPush();

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_disallowNightPush();

            // [Notice]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_showNoticeView(string placement, [MarshalAs(UnmanagedType.I1)] bool ignoreFrequency);

            // [External browser]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_openWebBrowser(string url);

            // [Kakao]
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_initKakao(string clientID, string clientSecret);

            /// <summary>
            /// Same signature as _patiunity_initKakao but bound to a separate export; which one a
            /// caller uses is not decided in this class.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool _patiunity_initKakao_v3(string clientID, string clientSecret);

            /// <summary>
            /// Results arrive only through the delegates, with the same lifetime rule as every
            /// other callback pair.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_getKakaoFriends(CSCallback success, CSCallback failure);

            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_getKakaoChatRooms(CSCallback success, CSCallback failure);

            /// <summary>
            /// CharSet.Ansi with LPStr sends each string as a null-terminated single-byte buffer;
            /// jsonMetainfo is passed as text and not checked for valid JSON here.
            /// </summary>
            [DllImport("patisdk", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_sendKakaoMessageToChatRoom(
                    [MarshalAs(UnmanagedType.LPStr)] string receiver,
                    [MarshalAs(UnmanagedType.LPStr)] string templateId,
                    [MarshalAs(UnmanagedType.LPStr)] string jsonMetainfo,
                    CSCallback success,
                    CSCallback failure);

            /// <summary>
            /// Marshalling matches the chat-room send exactly; only the native entry point differs.
            /// </summary>
            [DllImport("patisdk", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_sendKakaoLinkMessage(
                    [MarshalAs(UnmanagedType.LPStr)] string receiver,
                    [MarshalAs(UnmanagedType.LPStr)] string templateId,
                    [MarshalAs(UnmanagedType.LPStr)] string jsonMetainfo,
                    CSCallback success,
                    CSCallback failure);

            /// <summary>
            /// Takes no input and reports back only through the two delegates.
            /// </summary>
            [DllImport("patisdk", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _patiunity_showKakaoMessageBlockDialog(CSCallback success, CSCallback failure);
        }

        /// <summary>
        /// Thin wrapper with no arguments; any effect comes from native code.
        /// </summary>
        public void UpdateCallback()
        {
            NativeMethods._patiunity_updateCallback();
        }

        /// <summary>
        /// Returns the native one-byte result converted to a managed bool.
        /// </summary>
        public bool InitSDK()
        {
            return NativeMethods._patiunity_initSDK();
        }

        public void SetTestMode()
        {
            NativeMethods._patiunity_setTestMode();
        }

        public void GameLaunched()
        {
            NativeMethods._patiunity_gameLaunched();
        }

        /// <summary>
        /// Passes both delegates straight through, so their lifetime is the caller's
        /// responsibility.
        /// </summary>
        public void GetVersionInfo(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_getVersionInfo(success, failure);
        }

        public void TryAutoLogin(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_tryAutoLogin(success, failure);
        }

        /// <summary>
        /// The bool is forwarded to the extern, whose own I1 attribute sets how it is marshalled.
        /// </summary>
        public void Login([MarshalAs(UnmanagedType.I1)] bool enableAutoLogin, string auth, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_login(enableAutoLogin, auth, success, failure);
        }

        public void LoginCancelUnregister(string auth, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_loginCancelUnregister(auth, success, failure);
        }

        public void AddAuth(string auth, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_addAuth(auth, success, failure);
        }

        public void Logout(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_logout(success, failure);
        }

        public bool ClearLocalLoginInfo()
        {
            return NativeMethods._patiunity_clearLocalLoginInfo();
        }

        /// <summary>
        /// The password is forwarded unchanged, with no length or null check.
        /// </summary>
        public void Unregister(string password, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_unregister(password, success, failure);
        }

        public void RemoveGuestInfoPermanently()
        {
            NativeMethods._patiunity_removeGuestInfoPermanently();
        }

        public void RemoveTermsPermanently()
        {
            NativeMethods._patiunity_removeTermsPermanently();
        }

        public bool IsGuest()
        {
            return NativeMethods._patiunity_isGuest();
        }

        public bool IsEnableAutoLogin()
        {
            return NativeMethods._patiunity_isEnableAutoLogin();
        }

        /// <summary>
        /// Any int the native side returns is passed through unchanged.
        /// </summary>
        public int GetLoggedInUserId()
        {
            return NativeMethods._patiunity_getLoggedInUserId();
        }

        public int GetLoggedInAuthType()
        {
            return NativeMethods._patiunity_getLoggedInAuthType();
        }

        public void GetGifts(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_getGifts(success, failure);
        }

        /// <summary>
        /// No range check, so zero or negative serial numbers are sent as they are.
        /// </summary>
        public void ConsumeGift(int giftSN, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_consumeGift(giftSN, success, failure);
        }

        public void UseCoupon(string coupon, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_useCoupon(coupon, success, failure);
        }

        public void GetCashProducts(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_getCashProducts(success, failure);
        }

        /// <summary>
        /// Replaces whatever purchase callback the native side held before, if it replaces at all;
        /// this layer keeps no copy.
        /// </summary>
        public void SetPurchaseCashCallback(CSCallback success)
        {
            NativeMethods._patiunity_setPurchaseCashCallback(success);
        }

        /// <summary>
        /// Only failure is reported through this call's delegate.
        /// </summary>
        public void PurchaseCashProduct(string pid, CSCallback failure)
        {
            NativeMethods._patiunity_purchaseCashProduct(pid, failure);
        }

        public void CheckTerms(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_checkTerms(success, failure);
        }

        public bool AgreeTerms()
        {
            return NativeMethods._patiunity_agreeTerms();
        }

        public bool IsTermsAgreed()
        {
            return NativeMethods._patiunity_isTermsAgreed();
        }

        public bool IsEnablePushService()
        {
            return NativeMethods._patiunity_isEnablePushService();
        }

        public void EnablePushService()
        {
            NativeMethods._patiunity_enablePushService();
        }

        public void DisablePushService()
        {
            NativeMethods._patiunity_disablePushService();
        }

        /// <summary>
        /// The caller must keep this delegate alive while native code may invoke it.
        /// </summary>
        public void SetPushArrivedCallback(CSCallback callback)
        {
            NativeMethods._patiunity_setPushArrivedCallback(callback);
        }

        public bool IsAllowedNightPush()
        {
            return NativeMethods._patiunity_isAllowedNightPush();
        }

        public void AllowNightPush()
        {
            NativeMethods._patiunity_allowNightPush();
        }

        public void DisallowNightPush()
        {
            NativeMethods._patiunity_disallowNightPush();
        }

        /// <summary>
        /// Passes the managed bool to the extern, which marshals it as a single byte.
        /// </summary>
        public bool ShowNoticeView(string placement, bool ignoreFrequency)
        {
            return NativeMethods._patiunity_showNoticeView(placement, ignoreFrequency);
        }

        /// <summary>
        /// The url is forwarded without any format check.
        /// </summary>
        public void OpenWebBrowser(string url)
        {
            NativeMethods._patiunity_openWebBrowser(url);
        }

        public bool InitKakao(string clientID, string clientSecret)
        {
            return NativeMethods._patiunity_initKakao(clientID, clientSecret);
        }

        /// <summary>
        /// Separate entry point with the same arguments and bool result as InitKakao.
        /// </summary>
        public bool InitKakao_v3(string clientID, string clientSecret)
        {
            return NativeMethods._patiunity_initKakao_v3(clientID, clientSecret);
        }

        public void GetKakaoFriends(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_getKakaoFriends(success, failure);
        }

        public void GetKakaoChatRooms(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_getKakaoChatRooms(success, failure);
        }

        /// <summary>
        /// receiver, templateId and jsonMetainfo are converted to single-byte strings by the
        /// extern's marshalling.
        /// </summary>
        public void SendKakaoMessageToChatRoom(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_sendKakaoMessageToChatRoom(receiver, templateId, jsonMetainfo, success, failure);
        }

        /// <summary>
        /// Identical argument flow to SendKakaoMessageToChatRoom but bound to a different native
        /// export.
        /// </summary>
        public void SendKakaoLinkMessage(string receiver, string templateId, string jsonMetainfo, CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_sendKakaoLinkMessage(receiver, templateId, jsonMetainfo, success, failure);
        }

        public void ShowKakaoMessageBlockDialog(CSCallback success, CSCallback failure)
        {
            NativeMethods._patiunity_showKakaoMessageBlockDialog(success, failure);
        }
    }
}
