/*
 * Callback shape that receives a list of chat rooms typed as plain objects.
 */
namespace Seltaria.Callback.Kakao
{
    public delegate void OnGetKakaoChatRoomsSuccess(System.Collections.Generic.List<object> chatRooms);
}
