/*
 * Runs the pictorial making tutorial. On the main panel it waits for loading to finish, snaps the
 * item grid to its first entry and keeps scroll views frozen while the steps run. The two studio
 * phases use the default flow: one is accepted after the pre-UI area is hidden, the other while
 * toggle index 5 is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class PictorialMaking : TutorialBase
    {
        public class PictorialMaking_1 : GenericPhaseBase<PictorialMainPanel>
        {
            protected override IEnumerator _Do(PictorialMainPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                while (panel._loadingImage.activeInHierarchy)
                    yield return 0;

                // Centers item 0 before the scroll views are frozen, so the steps start from the
                // first item.
                panel._items.GetComponent<UIGridSnapEx>().SetCenterItemByIndex(0);

                TutorialManager.Instance.BlockInput();
                yield return DisableScrollbars(panel);
                yield return TutorialManager.Instance.ExecutePhase(panel, this);
                yield return EnableScrollbars(panel);

                TutorialManager.Instance.UnblockInput();
            }
        }


        public class PictorialMaking_3 : GenericPhaseBase<PictorialStudioPanel>
        {
            protected override bool CheckSpecificCondition(PictorialStudioPanel panel)
            {
                return !panel._areaPreUI.gameObject.activeInHierarchy;
            }
        }

        public class PictorialMaking_4 : GenericPhaseBase<PictorialStudioPanel>
        {
            protected override bool CheckSpecificCondition(PictorialStudioPanel panel)
            {
                // Reads toggle index 5, so the studio's toggle list needs at least six entries.
                return panel._studioContext._toggleList[5].isOn;
            }
        }
    }
}
