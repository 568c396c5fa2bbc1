/// <summary>
/// 가차 구매 정의서 항목
/// </summary>
public class GachaStockPrototype : StockPrototypeBase
{
	/// <summary>
	/// Gacha entry extending StockPrototypeBase with three integer values from the definition.
	/// </summary>
	public int nw;
	
	public int pw;
	
	public int gp;
}
