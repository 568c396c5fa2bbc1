/*
 * Fills a list row for one costume set. Setting data looks the set up in the stock definitions. It
 * then writes the set's name and its start and end dates, converted to server-local time and
 * printed as yyyy.MM.dd ~ yyyy.MM.dd.
 */
using UnityEngine;
using UnityEngine.UI;

// A new-brand set of the special box: its name and sale period.
public class NewBrandListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string setId;

		public DataPrototype(string setId)
		{
			this.setId = setId;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	Text _period;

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
			var set = Def.stockDefinition_c.sSetList[_data.setId];
			_name.text = ST.GetCostumeSetName(_data.setId);
			_period.text = string.Format("{0:yyyy.MM.dd} ~ {1:yyyy.MM.dd}", Util.GetServerLocalDateTime(set.startDate), Util.GetServerLocalDateTime(set.endDate));
		}
	}
}
