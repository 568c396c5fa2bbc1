/// <summary>
/// The product kinds a shop item can be, as named values.
/// </summary>
public enum ShopItemProductType
{
	money,
	energy,
	gachaTicket,
	sBoxVoucher,
}
