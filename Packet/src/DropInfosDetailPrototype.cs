/*
 * GetDropStages flattens the map into DropInfo rows: one per stage for the stage drop types, one
 * per chapter for starReward, and one bare row for every other type.
 */
using System.Collections.Generic;

// where an item drops: { "costume": [10203, 10301], "shop_normal": [], "starReward": [2] ... }
// values are stage keys (chapter*10000 + npc*100 + stage) for stage drops, chapters for starReward
public class DropInfosDetailPrototype : Dictionary<DropInfosDetailPrototype.DropType, List<int>>
{
	public enum DropType
	{
		costume,
		design,
		material,
		starReward,
		contest,
		shop_normal,
		shop_make,
		shop_beauty,
		shop_luckybox,
		shop_new,
		shop_special,
		eventPage,
	}

	public class DropInfo
	{
		public DropType dropType;
		public int stage;
		public int chapter;
	}

	public List<DropInfo> GetDropStages()
	{
		var result = new List<DropInfo>();
		foreach (var kv in this)
		{
			switch (kv.Key)
			{
				case DropType.costume:
				case DropType.design:
				case DropType.material:
					// For example, stage 10203 gives chapter 10203 / 10000 = 1. An empty list here
					// adds no row.
					foreach (var stage in kv.Value)
						result.Add(new DropInfo { dropType = kv.Key, stage = stage, chapter = stage / 10000 });
					break;
				case DropType.starReward:
					foreach (var chapter in kv.Value)
						result.Add(new DropInfo { dropType = kv.Key, chapter = chapter });
					break;
				default:
					// The shop, contest and event types add a single row even when their list is
					// empty.
					result.Add(new DropInfo { dropType = kv.Key });
					break;
			}
		}
		return result;
	}
}
