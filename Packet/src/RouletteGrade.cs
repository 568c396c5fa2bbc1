/// <summary>
/// Roulette tiers, from bronze up to diamond.
/// </summary>
public enum RouletteGrade
{
	bronze,
	silver,
	gold,
	platinum,
	diamond,
}
