/*
 * Runs the star reward preview tutorial on the single mode panel. Named steps open the first or
 * second star reward preview and show the star dress avatar with the status bar hidden. After the
 * steps, the preview is closed, the avatar rolled back and the status bar shown again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single7 : TutorialBase
    {
        public class Single7_1 : GenericPhaseBase<SingleModePanel>
        {
            protected override IEnumerator _Do(SingleModePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                panel.reservedChapterIdx = -1;

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
                panel.OnClickClosePreviewStarReward();
                yield return panel.RollBackOrgAvatar();

                UI.ShowStatusBar();

                // Input stays blocked for a further 0.5 s after the status bar returns.
                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.UnblockInput();
            }

            private IEnumerator ShowFirstStarRewardPreview(SingleModePanel panel)
            {
                panel.OnClickPreviewStarReward(0);

                yield return 0;
            }

            private IEnumerator ShowSecondStarRewardPreview(SingleModePanel panel)
            {
                panel.OnClickPreviewStarReward(1);

                yield return 0;
            }

            private IEnumerator ShowStarDressAvatar(SingleModePanel panel)
            {
                UI.HideStatusBar();
                yield return panel.ShowStarDressAvatar();
            }
        }
    }
}
