/*
 * Login methods. AuthInfo writes the member name into its JSON.
 */
namespace Seltaria
{
	public enum AuthType
	{
		none,
		guest,
		kakao
	}
}
