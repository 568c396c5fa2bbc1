/// <summary>
/// Push provider whose GetRegistrationId returns the same constant string every call.
/// </summary>
public class FakePNProvider : PNProvider
{
	public override string GetRegistrationId()
	{
		return "<PUSH_REGISTRATION_ID>";
	}
}
