/*
 * Callback shape that takes two untyped lists, split by parameter name into app and non-app
 * friends.
 */
namespace Seltaria.Callback.Kakao
{
    public delegate void OnGetKakaoFriendsSuccess(System.Collections.Generic.List<object> appFriends, System.Collections.Generic.List<object> nonAppFriends);
}
