/*
 * Returns to the main menu and then forces the male-creation tutorial guide notification.
 */
using UnityEngine;

public class MaleCreationAvailableDialog : ModalPanel
{
	public void OnClickCreationNow()
	{
		UI.DisappearTo<MainMenuPanel>(p => NotiQueue.Instance.ClickForceTutorialNoti(Def.notiDefinition.tutorial[NotiType.MaleCreate].guideNoti));
	}
}
