/*
 * Shows two sample phases. One on the main menu waits three seconds and gives a gold reward from a
 * named step. One on the single mode panel waits, freezes scroll views held in a local array and
 * restores them after the steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Sample : TutorialBase
    {
        public class Sample_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(3f);

                // Init has already cleared the rewards; clearing again after the wait leaves only
                // what GiveGold adds during this run.
                rewards.Clear();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Adds 1000 money to the phase's reward list, which TutorialBase.Rewards collects, and
            /// shows a reward popup for it tagged as a tutorial reward.
            /// </summary>
            private IEnumerator GiveGold(MainMenuPanel panel)
            {
                var reward = new CReward(RewardType.money, 1000);
                rewards.Add(reward);

                UI.Appear<RewardPopup>(p =>
                {
                    p.InitAfterAppear(reward, RewardFromType.Tutorial);
                    p.StartAnimation(0f, true);
                }, null, null, true);

                yield break;
            }
        }

        public class Sample_2 : GenericPhaseBase<SingleModePanel>
        {
            protected override IEnumerator _Do(SingleModePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(1.5f);

                // Keeps the array in a local variable instead of the base cache, so only this
                // method restores these scroll views.
                var scrollRects = panel.GetComponentsInChildren<ScrollRect>();
                foreach (var sr in scrollRects)
                    sr.enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                foreach (var sr in scrollRects)
                    sr.enabled = true;

                TutorialManager.Instance.UnblockInput();
            }
        }
    }
}
