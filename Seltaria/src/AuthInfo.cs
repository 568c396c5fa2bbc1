/*
 * A fluent builder for the login method. ToJson writes the enum member's name, which is "none"
 * until a setter has run.
 */
namespace Seltaria
{
	public class AuthInfo
	{
		private AuthType type = AuthType.none;

		public AuthInfo setKakao()
		{
			type = AuthType.kakao;
			return this;
		}

		public AuthInfo setGuest()
		{
			type = AuthType.guest;
			return this;
		}

		// the form the native library takes
		internal string ToJson()
		{
			return "{\"type\":\"" + type + "\"}";
		}
	}
}
