using System.Collections.Generic;

/// <summary>
/// 재료 직접 구매 정의서 항목
/// </summary>
public class MakingStockPrototype : StockPrototypeBase
{
	/// <summary>
	/// 재료 직접 구매로 구입할 수 있는 재료 목록
	/// </summary>
	public List<MaterialsInfo> materials;

    /// <summary>
	/// 재료 직접 구매로 구입할 수 있는 디자인 소스 목록
	/// </summary>
	public List<string> designSources;

	/// <summary>
	/// 재료 직접 구매로 구입할 수 있는 원소 항목
	/// </summary>
	public class MaterialsInfo
	{
		/// <summary>
		/// materials.st -> abbr
		/// </summary>
		public string materialId;
		/// <summary>
		/// Quantity of the material named by materialId that this making stock entry provides.
		/// </summary>
		public int qty;
	}
}
