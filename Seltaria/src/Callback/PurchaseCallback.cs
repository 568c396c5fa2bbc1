/*
 * Purchase result signature with a success flag plus a dictionary of extra fields whose keys are
 * not fixed.
 */
namespace Seltaria.Callback
{
    public delegate void OnPurchaseCashResult(bool hasSuccess, System.Collections.Generic.Dictionary<string, object> otherInfos);
}
