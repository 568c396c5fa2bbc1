public class DefaultBillingProvider : BillingProvider
{
}
