/*
 * On appear, shows the daily play count and the current schedule's start and end, in server local
 * time, as month/day hour:minute.
 */
using UnityEngine;
using UnityEngine.UI;

// explains the audition: daily play count and the current schedule
public class AuditionInformDialog : ModalPanel
{
	[SerializeField] Text _textPlayCnt;
	[SerializeField] Text _textSchedule;

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		// GetCurrentSchedule throws when no schedule covers the current time.
		var schedule = Def.auditionDefinition.GetCurrentSchedule();
		_textPlayCnt.text = Def.auditionDefinition.playCnt.ToString();
		_textSchedule.text = string.Format("{0:MM/dd HH:mm} ~ {1:MM/dd HH:mm}",
			Util.GetServerLocalDateTime(schedule.startDate), Util.GetServerLocalDateTime(schedule.endDate));
	}
}
