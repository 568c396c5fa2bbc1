/*
 * Keeps a process-wide set of reserved costumes and the categories they occupy, in static state
 * shared by every caller. ReserveCostumes replaces both collections together and Unset empties
 * both, so through these methods the category lookup stays in step with the costume list.
 */
using System.Collections.Generic;

public class MybagCategoryLocker
{
	private static List<CostumeInfo> reservedCostumes;

	/// <summary>
	/// Used as a set, where only the keys matter. Each costume's type is stored with the value
	/// true, so several costumes of one type yield a single entry.
	/// </summary>
	private static Dictionary<string, bool> reservedCategories;

	static MybagCategoryLocker()
	{
		MybagCategoryLocker.reservedCostumes = new List<CostumeInfo>();
		MybagCategoryLocker.reservedCategories = new Dictionary<string, bool>();
	}

	public MybagCategoryLocker()
	{
	}

	/// <summary>
	/// Returns the live static list, not a copy, so changes made by a caller alter the reservation.
	/// </summary>
	public static List<CostumeInfo> GetReservedCostumes()
	{
		return MybagCategoryLocker.reservedCostumes;
	}

	public static bool IsReservedCategory(string category)
	{
		return MybagCategoryLocker.reservedCategories.ContainsKey(category);
	}

	public static void ReserveCostumes(List<CostumeInfo> costumes)
	{
		// Both collections are cleared first, so each call replaces the previous reservation
		// rather than adding to it.
		MybagCategoryLocker.reservedCostumes.Clear();
		MybagCategoryLocker.reservedCategories.Clear();
		MybagCategoryLocker.reservedCostumes.AddRange(costumes);
		foreach (CostumeInfo costume in costumes)
		{
			MybagCategoryLocker.reservedCategories[costume.type] = true;
		}
	}

	public static void Unset()
	{
		MybagCategoryLocker.reservedCostumes.Clear();
		MybagCategoryLocker.reservedCategories.Clear();
	}
}
