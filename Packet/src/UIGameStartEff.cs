using UnityEngine;
using UnityEngine.UI;

// The banner shown when a game mode starts: the mode's mark (the child named by modeKey), a title and a subtitle.
[RequireComponent(typeof(CanvasGroup))]
public class UIGameStartEff : MonoBehaviour
{
	[SerializeField]
	private Text _title;
	[SerializeField]
	private Text _subTitle;
	[SerializeField]
	private Transform _modeMarks;

	public void Init(string modeKey, string title, string subTitle)
	{
		// Alpha goes back to 1 so a banner that is used again shows even if it was left faded.
		GetComponent<CanvasGroup>().alpha = 1f;
		this._title.text = title;
		this._subTitle.text = subTitle;
		for (int i = 0; i < this._modeMarks.childCount; i++)
		{
			Transform mark = this._modeMarks.GetChild(i);
			// A modeKey that matches no child leaves every mark hidden.
			mark.gameObject.SetActive(mark.name == modeKey);
		}
	}
}
