/*
 * Runs the attendance event tutorial on the attendance dialog in two phases: the first is accepted
 * while an attendance reward can be received, the second once the receive button is no longer
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class AttendEvent : TutorialBase
    {
        public class AttendEvent_1 : GenericPhaseBase<AttendEventDialog>
        {
            protected override bool CheckSpecificCondition(AttendEventDialog panel)
            {
                return GameData.EventInfo.IsAttendEventReceivable();
            }
        }

        public class AttendEvent_2 : GenericPhaseBase<AttendEventDialog>
        {
            protected override bool CheckSpecificCondition(AttendEventDialog panel)
            {
                return !panel._receiveBtn.interactable;
            }
        }
    }
}
