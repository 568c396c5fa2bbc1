/*
 * Failure callback signature with an error code, a message and a loosely typed dictionary of extra
 * fields.
 */
namespace Seltaria.Callback
{
    public delegate void OnPaymentFailure(string errorCode, string errorMsg, System.Collections.Generic.Dictionary<string, object> otherInfos);
}
