/*
 * Runs the new-start reward tutorial. It first runs on the event list while that login event's
 * reward is receivable and its count is 0, then on that event's popup, where the costume set name
 * of its first reward is stored for the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class StartEvent : TutorialBase
    {
        public class StartEvent_1 : GenericPhaseBase<EventListDialog>
        {
            protected override bool CheckSpecificCondition(EventListDialog panel)
            {
                return GameData.EventInfo.IsEventRewardReceivable("newStartReward") &&
                       GameData.EventInfo.GetLoginEventInfo("newStartReward").cnt == 0;
            }

            protected override IEnumerator _Do(EventListDialog panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class StartEvent_2 : GenericPhaseBase<EventPopupPanel>
        {
            protected override bool CheckSpecificCondition(EventPopupPanel panel)
            {
                return panel.eventInfo.eventId == "newStartReward";
            }

            protected override IEnumerator _Do(EventPopupPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                // Cuts the first reward's costume id at its last '(': an id such as "abc(x)" gives
                // the key "abc". An id without '(' makes LastIndexOf return -1, and Substring then
                // throws.
                var firstCostumeId = Def.eventDefinition.loginEventRewards["newStartReward"].eventRewards[0].GetCostumeId();
                var setKey = firstCostumeId.Substring(0, firstCostumeId.LastIndexOf("("));
                var setName = ST.GetCostumeSetName(setKey);

                // Stored under {SetName} in reservedKeyword before ExecutePhase, so it is in place
                // while the steps run.
                TutorialManager.Instance.reservedKeyword["{SetName}"] = setName;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }
    }
}
