using UnityEngine;

// Shows the icon of one currency: of its children, only the one named after the currency is active.
public class UICurrencyIcon : MonoBehaviour
{
	private Currency _currency;

	public Currency currency
	{
		get
		{
			return this._currency;
		}
		set
		{
			this._currency = value;
			// The name of the enum member is the child name to match.
			string name = value.ToString();
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				// If no child has that name, no icon shows.
				child.gameObject.SetActive(child.name == name);
			}
		}
	}
}
