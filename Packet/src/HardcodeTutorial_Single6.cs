/*
 * Runs the tutorial for stage 1-2-2 for a female character. The stage phase waits for the next
 * button to hide. The bag phase freezes both scroll views by path for its steps, then restores
 * them and clears the input block, focus mask and marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single6 : TutorialBase
    {
        public class Single6_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                // Only the stage and gender are checked; unlike the neighboring stage tutorials,
                // item ownership is not.
                return panel.chapterIdx == 1 && panel.npcIdx == 2 && panel.stageNum == 2 &&
                       GameData.Character.gender == Gender.w;
            }

            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                yield return Util.WaitForSignal(() => !panel._btnNext.gameObject.activeInHierarchy);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }
        }

        public class Single6_2 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            protected override IEnumerator _Do(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.DisableMarker();
            }
        }
    }
}
