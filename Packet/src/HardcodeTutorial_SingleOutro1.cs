/*
 * Runs a tutorial on the reward panel shown over the outro of stage 1-1-5. It applies to a female
 * character who owns neither the costume of npcRequests[101] nor that costume's first design
 * source. A named step masks and box-marks the reward items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class SingleOutro1 : TutorialBase
    {
        public class SingleOutro1_1 : GenericPhaseBase<SimpleRewardGetPanel>
        {
            protected override bool CheckSpecificCondition(SimpleRewardGetPanel panel)
            {
                // The reward panel alone is not enough: an outro panel must be in the stack, and
                // that outro panel's chapter, NPC and stage decide the match.
                if (!UI.IsExistPanelInStack<SingleModeStageOutroPanel>())
                    return false;
                if (GameData.Items.HaveItemByItemId(
                    Def.stockDefinition.mStockList[Def.singleModeDefinition.npcRequests[101].costume]
                        .designSources[0]))
                {
                    return false;
                }

                if (GameData.Items.HaveItemByItemId(Def.singleModeDefinition.npcRequests[101].costume))
                {
                    return false;
                }

                var outroPanel = UI.GetPanelInStack<SingleModeStageOutroPanel>() as SingleModeStageOutroPanel;
                return outroPanel.chapterIdx == 1 && outroPanel.npcIdx == 1 && outroPanel.stageNum == 5 &&
                       GameData.Character.gender == Gender.w;
            }

            /// <summary>
            /// Waits 0.5 s with input blocked, runs the steps, then clears the input block, marker
            /// and mask.
            /// </summary>
            protected override IEnumerator _Do(SimpleRewardGetPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.5f);
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
            }

            /// <summary>
            /// Masks and box-marks the reward items group.
            /// </summary>
            private IEnumerator FocusMaterialReward(SimpleRewardGetPanel panel)
            {
                var bounds = UIUtil.GetBoundOf(new RectTransform[]
                {
                    panel._rewardGroupTypeItems.transform as RectTransform
                });
                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds);
                yield return 0;
            }
        }
    }
}
