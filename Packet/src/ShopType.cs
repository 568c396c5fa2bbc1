/// <summary>
/// Three shop kinds as named values: nmShop, designShop and btShop.
/// </summary>
public enum ShopType
{
	nmShop,
	designShop,
	btShop,
}
