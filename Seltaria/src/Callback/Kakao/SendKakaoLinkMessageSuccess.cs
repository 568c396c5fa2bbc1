/*
 * Parameterless callback signature that carries no data beyond being invoked.
 */
namespace Seltaria.Callback.Kakao
{
    public delegate void OnSendKakaoLinkMessageSuccess();
}
