/*
 * Fills the attached Text with the string table entry for _stKey and refreshes it whenever
 * StringTable reports a change through OnSTChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class StringTableMapper : MonoBehaviour
{
	[SerializeField]
	private string _stKey;

	private Text textObj;


	private void Awake()
	{
		this.textObj = this.GetComponent<Text>();
		// With no key set, the label's own text in the scene is used as the key.
		if (_stKey.IsNullOrEmpty())
		{
			_stKey = this.textObj.text;
		}
		this.SetText();

		StringTable.RegisterListener(this);
	}

	private void OnDestroy()
	{
		StringTable.UnregisterListener(this);
	}

	private void SetText()
	{
		var value = ST.Get(_stKey);
		this.textObj.text = value;
	}

	public void OnSTChanged()
	{
		SetText();
	}

}
