using System;
using System.Collections.Generic;

/// <summary>
/// 상점 아이템 정의서
/// </summary>
public class CStockDefinition : IDef2, IDef
{
	/// <summary>
	/// 실재화로 구입할 수 있는 아이템 정의서
	/// </summary>
	public Dictionary<string, NormalStockPrototype> nStockList;
	
	/// <summary>
	/// 재료를 직접 구매로 구입할 수 있는 아이템 정의서
	/// </summary>
	public Dictionary<string, MakingStockPrototype> mStockList;
	
	/// <summary>
	/// 가차로 구입할 수 있는 아이템 정의서
	/// </summary>
	public Dictionary<string, StockPrototypeBase> bStockList;
	
	/// <summary>
	/// 챕터 별 가차 슬롯 정의서
	/// </summary>
	public List<List<string>> gachaSlots;
	
	/// <summary>
	/// 가차슬롯 묶음 정의서
	/// </summary>
	public Dictionary<string, List<GachaBundlesProbPrototype>> gachaBundles;
	
	/// <summary>
	/// final stock information.
    /// 재화 구입 아이템 리스트
	/// </summary>
	public List<StockListItemAdapter> nStockShopListItemAdapter = new List<StockListItemAdapter>();
	
	/// <summary>
	/// 가차 구입 아이템 리스트
	/// </summary>
	public List<StockListItemAdapter> bStockShopListItemAdapter = new List<StockListItemAdapter>();
	
	/// <summary>
	/// late create
	/// </summary> 
	void IDef2.OnLateCreate()
	{
		// Rebuilt on every load, so the list is cleared first; otherwise entries from an earlier
		// pass would be duplicated.
		nStockShopListItemAdapter.Clear();
		if (! nStockList.IsNullOrEmpty())
		{
			foreach (KeyValuePair<string, NormalStockPrototype> item in nStockList)
			{
				nStockShopListItemAdapter.Add(new StockBasePrototypeAdapter(item.Key, item.Value));
			}
		}
		
		bStockShopListItemAdapter.Clear ();
		if (! bStockList.IsNullOrEmpty ())
		{
			foreach (KeyValuePair<string, StockPrototypeBase> item in bStockList)
			{
				bStockShopListItemAdapter.Add(new StockBasePrototypeAdapter(item.Key, item.Value));
			}
		}
	}

	void IDef.OnCreate()
	{
	}
	
	/// <summary>
	/// Lookup order is normal, making, gacha, then the common sStockList. The first match wins,
	/// null lists are skipped, and null means no match.
	/// </summary>
	public StockPrototypeBase GetStockInfo(string stockId)
	{
		if (nStockList != null && nStockList.ContainsKey(stockId))
		{
			return nStockList[stockId];
		}
		else if (mStockList != null && mStockList.ContainsKey(stockId))
		{
			return mStockList[stockId];
		}
		else if (bStockList != null && bStockList.ContainsKey(stockId))
		{
			return bStockList[stockId];
		}
		else if (Def.stockDefinition_c.sStockList != null && Def.stockDefinition_c.sStockList.ContainsKey(stockId))
		{
			return Def.stockDefinition_c.sStockList[stockId];
		}
		
		return null;
	}
	
	/// <summary>
	/// Requires clearChapterIdx &gt;= 1 because the previous chapter's slots are compared; 0
	/// throws. Every new slot must be a key of gachaBundles or the indexer throws.
	/// </summary>
	public List<string> GetNewGachaCostumeIdList(int clearChapterIdx)
	{
		List<string> newCostumeIdList = new List<string>();
		// E.g. previous slots [a, b] and current [b, c] give the new slot c, then every costumeId
		// in gachaBundles[c].
		for (int i = 0; i < this.gachaSlots[clearChapterIdx].Count; i++)
		{
			// 신규 가챠 아이탬 확인
			if (this.gachaSlots[clearChapterIdx - 1].Contains(
				this.gachaSlots[clearChapterIdx][i]) == false)
			{
				newCostumeIdList.Add(this.gachaSlots[clearChapterIdx][i]);
			}
		}
		
		// 신규 가차 코스튬 목록의 상세 구성 항목 가져오기.
		List<string> gachaContentsList = new List<string>();
		for (int i = 0; i < newCostumeIdList.Count; i++)
		{
			for (int j = 0; j < this.gachaBundles[newCostumeIdList[i]].Count; j++)
			{
				gachaContentsList.Add(this.gachaBundles[newCostumeIdList[i]][j].costumeId);
			}
		}
		
		return gachaContentsList;
	}
}
