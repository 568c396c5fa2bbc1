/*
 * Push signature with a gift box refresh flag and the raw push payload as a dictionary.
 */
namespace Seltaria.Callback
{
    public delegate void OnPushCallback(bool needRefreshGiftbox, System.Collections.Generic.Dictionary<string, object> pushRawData);
}
