using UnityEngine;
using UnityEngine.UI;

// A collection group: its name and how many of its sets the player has completed; a tap opens the group.
public class CollectionGroupItemContext : ListItemContext
{
	[SerializeField]
	Text _name;
	[SerializeField]
	Text _progress;

	private string _groupId;
	/// <summary>
	/// Setting the id recomputes the name and progress for the current character's gender. A set
	/// counts as complete when every costume id in it is owned, shown as e.g. "2/5".
	/// </summary>
	public string groupId
	{
		get
		{
			return _groupId;
		}
		set
		{
			_groupId = value;
			Gender gender = GameData.Character.gender;
			_name.text = ST.GetCollectionST(Def.collectionDefinition.GetGroupPrototype(_groupId, gender).stKey);

			int total = 0;
			int completed = 0;
			foreach (var set in Def.collectionDefinition.setList.Values)
			{
				if (set.groupId != _groupId || set.gender != gender)
				{
					continue;
				}
				total++;
				if (set.costumeIds.TrueForAll(id => GameData.Items.HaveItemByItemId(id)))
				{
					completed++;
				}
			}
			_progress.text = string.Format("{0}/{1}", completed, total);
		}
	}

	public void OnClick()
	{
		string id = _groupId;
		UI.Appear<CollectionViewPanel>(p => p.Init(id));
	}
}
