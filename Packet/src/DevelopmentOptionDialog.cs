/*
 * Toggling flips TutorialManager's enable flag and rewrites the label, and clearing deletes every
 * PlayerPrefs key the app has stored.
 */
using UnityEngine;
using UnityEngine.UI;

// developer switches reached from the status bar
public class DevelopmentOptionDialog : ModalPanel
{
	[SerializeField] Text _textTutorial;

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		UpdateUI();
	}

	private void UpdateUI()
	{
		// The label is refreshed on each appear, so it matches the current flag every time the
		// dialog opens.
		_textTutorial.text = TutorialManager.Instance.enable ? "Tutorial ON" : "Tutorial OFF";
	}

	public void OnClickToggleTutorial()
	{
		TutorialManager.Instance.enable = !TutorialManager.Instance.enable;
		UpdateUI();
	}

	public void OnClickClearLocalData()
	{
		PlayerPrefs.DeleteAll();
		OverlayIconManager.Instance.ShowSimpleNotice("local data cleared");
	}
}
