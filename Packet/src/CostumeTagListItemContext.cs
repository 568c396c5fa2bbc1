using UnityEngine;
using UnityEngine.UI;

// A tag of a costume's info.
public class CostumeTagListItemContext : ListItemContext
{
	[SerializeField]
	Text _text;

	private string _tagText;
	public string tagText
	{
		get
		{
			return _tagText;
		}
		set
		{
			_tagText = value;
			// The label shows ST.GetPartName of the tag, not the raw tag.
			_text.text = ST.GetPartName(_tagText);
		}
	}
}
