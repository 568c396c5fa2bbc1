/*
 * Parameterless callback signature with no payload.
 */
namespace Seltaria.Callback
{
    public delegate void OnUseCouponSuccess();
}
