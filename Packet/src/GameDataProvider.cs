/*
 * Keeps one place to read item and costume lists: the base class copies owned items (count above
 * zero) out of GameData.Items on LoadHavingItems and finds them by itemId. The dummy subclass
 * overrides Items, Costumes and LoadHavingItems, so the same lookups run over lists that Make
 * builds from a tutorial dress definition.
 */
using System.Collections.Generic;

/// <summary>
/// 服や持ち物の情報が必要な場所に便利なクラス。(ショップアイテム詳細ダイアログや、アイテム情報をレイヤアバタに着せるなどの用途)
/// </summary>
public class GameDataProvider
{
	private List<CItem> _items = new List<CItem>();

	private List<CostumeInfo> _costumes = new List<CostumeInfo>();

	public GameDataProvider() { }

	public GameDataProvider(List<CostumeInfo> costumes)
	{
		// Keeps the caller's list itself, so the Costumes setter later clears and refills that
		// same list.
		_costumes = costumes;
	}

	public virtual List<CItem> Items { get { return _items; } }

	public virtual List<CostumeInfo> Costumes
	{
		get { return _costumes; }
		set
		{
			_costumes.Clear();
			_costumes.AddRange(value);
		}
	}


	/// <summary>
	/// 手持ちのアイテムのリストを読み込む
	/// </summary>
	public virtual void LoadHavingItems()
	{
		// Rebuilt from scratch on each call, so items whose count dropped to zero disappear.
		_items.Clear();
		for (int i = 0; i < GameData.Items.Count; i++)
		{
			if (GameData.Items[i].cnt > 0)
			{
				_items.Add(GameData.Items[i]);
			}
		}
	}

	/// <summary>
	/// 手持ちのアイテムリストからアイテムを探す
	/// </summary>
	/// <param name="itemId"></param>
	/// <returns></returns>
	public CItem GetItemByItemId(string itemId)
	{
		// Goes through the virtual Items, so on the dummy provider it searches the dummy bag; the
		// first match wins and null means no match.
		for (int i = 0; i < Items.Count; i++)
		{
			if (Items[i].itemId == itemId)
			{
				return Items[i];
			}
		}
		return null;
	}
}

/// <summary>
/// ダミーの服や持ち物を提供するゲーム情報提供者
/// </summary>
public class DummyGameDataProvider : GameDataProvider
{
	private List<CItem>  items = new List<CItem>();
	private List<CostumeInfo> costumes = new List<CostumeInfo>();

	public DummyGameDataProvider() { }


	/// <summary>
	/// チュートリアル定義によるドレスを着替える
	/// </summary>
	/// <param name="def"></param>
	public void Make(CTutorialDefinition.StageInitDressPrototype def)
	{
		// Appends to the existing lists without clearing them, so a second call adds duplicates; a
		// null wear or bag list is skipped.
		if (def.wear != null)
		{
			foreach (var cid in def.wear)
			{
				CCostumeItem ret = new CCostumeItem();
				ret.itemId = cid;
				costumes.Add(ret.GetCostumeInfo());
			}
		}
		if (def.bag != null)
		{
			foreach (var iid in def.bag)
			{
				CItem ci = new CItem();

				// Each bag entry becomes one item with count 1 whose instance id is dummy:
				// followed by its itemId.
				ci.id = "dummy:" +iid;
				ci.itemId = iid;
				ci.exp = 0;
				ci.durability = 1;
				ci.characterId = GameData.Character.id;
				ci.cnt = 1;
				this.items.Add(ci);
			}
		}
		
	}

	/// <summary>
	/// 登録している服のコスチュームのホルダーを取得する
	/// </summary>
	/// <returns></returns>
	public CCharacterCostumeHolder GetCostumeHolder()
	{
		// Hands over the dummy costume list itself, with gender fixed to w.
		return new CCharacterCostumeHolder()
		{
			gender = Gender.w,
			costumes = costumes
		};
	}


	public override List<CItem> Items { get { return items; } }

	public override List<CostumeInfo> Costumes
	{
		get { return costumes; }
		// Unlike the base setter, this replaces the list reference instead of copying into the
		// current list.
		set { costumes = value; }
	}


	/// <summary>
	/// Does nothing, so the dummy bag stays exactly what Make built.
	/// </summary>
	public override void LoadHavingItems()
	{

	}

}
