/// <summary>
/// Abstract source of the device's push registration id.
/// </summary>
public abstract class PNProvider
{
    public abstract string GetRegistrationId();
}
