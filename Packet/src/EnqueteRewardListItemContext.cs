using System;
using UnityEngine;
using UnityEngine.UI;

// A kind of reward to choose after answering an enquete.
public class EnqueteRewardListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public RewardType type;

		public DataPrototype(RewardType type)
		{
			this.type = type;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	Transform _icons;	// one child per reward type, named after it

	public Action<RewardType> onClickHandler;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			// The type's name keys both the label text and the one icon child left active.
			string typeName = _data.type.ToString();
			_name.text = ST.Get(typeName);
			for (int i = 0; i < _icons.childCount; ++i)
			{
				var child = _icons.GetChild(i);
				child.gameObject.SetActive(child.name == typeName);
			}
		}
	}

	public void OnClick()
	{
		// Hands back only the reward type.
		onClickHandler.CallIfNotNull(_data.type);
	}
}
