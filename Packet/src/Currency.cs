/// <summary>
/// Currencies for prices and balances: in-game kinds, plus KRW and USD.
/// </summary>
public enum Currency
{
	money,
	gem,
	ctMoney,
	ptMoney,
	adMoney,
	adTicket,
	gachaTicket,
	sBoxVoucher,
	KRW,
	USD,
}
