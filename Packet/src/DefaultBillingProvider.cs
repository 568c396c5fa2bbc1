/// <summary>
/// Billing provider that uses BillingProvider's SeltariaSDK purchase flow unchanged.
/// </summary>
public class DefaultBillingProvider : BillingProvider
{
}
