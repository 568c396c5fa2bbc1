/// <summary>
/// Billing stub that skips SDK setup and rejects every purchase with a notice.
/// </summary>
public class FakeBillingProvider : BillingProvider
{
	public override void InitBilling()
	{
	}

	public override void RequestBilling(string productId)
	{
		OverlayIconManager.Instance.ShowSimpleNoticeST("CantPurchaseWithDebugMobile");
	}
}
