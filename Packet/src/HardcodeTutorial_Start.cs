/*
 * Runs the opening tutorial. The first phase hides everything and runs no steps: it blocks input,
 * fades the avatar and back cameras out, sets the main menu UI and status bar alpha to 0, turns
 * the notification area off, and leaves input blocked. The second phase re-applies the block, runs
 * steps that fade the avatar and then the UI back in, and finally restores the notification area
 * and input. The third phase points the single mode panel at chapter 1, NPC 1, stage 1 and freezes
 * its scroll views during the steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Start : TutorialBase
    {
        public class Start_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                TutorialManager.Instance.FadeClear();

                yield return BlackOut(panel);
            }

            /// <summary>
            /// Hides the inherited BlackOut. The zero alphas and the hidden NotiArea stay in place
            /// until Start_2's ShowUI and cleanup restore them.
            /// </summary>
            private IEnumerator BlackOut(MainMenuPanel panel)
            {
                TutorialManager.Instance.FadeOut(0, panel._avatarContext.avatarCamera, UI.instance.BackCamera);

                panel.transform.Find("UIArea").gameObject.GetComponent<CanvasGroup>().alpha = 0;
                UI.instance.statusBar.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                panel.transform.Find("UIArea/NotiArea").gameObject.SetActive(false);

                yield break;
            }
        }

        public class Start_2 : GenericPhaseBase<MainMenuPanel>
        {
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                // Re-applies the input block that Start_1 left on.
                yield return ResetUIBlock(panel);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.FadeClear();

                TutorialManager.Instance.UnblockInput();
                panel.transform.Find("UIArea/NotiArea").gameObject.SetActive(true);
            }

            private IEnumerator ShowCharacter(MainMenuPanel panel)
            {
                yield return TutorialManager.Instance.FadeIn(2f, panel._avatarContext.avatarCamera);
            }

            /// <summary>
            /// Hides the inherited ShowUI. Util.RollUp writes one value to both canvas groups, so
            /// the UI area and the status bar fade together while the back camera fades in.
            /// </summary>
            private IEnumerator ShowUI(MainMenuPanel panel)
            {
                var uiCanvasGroup = panel.transform.Find("UIArea").GetComponent<CanvasGroup>();
                var topMenuCanvasGroup = UI.instance.statusBar.GetComponent<CanvasGroup>();

                Util.RollUp(TutorialManager.Instance, 2f, 0f, 1f, a => topMenuCanvasGroup.alpha = uiCanvasGroup.alpha = a);
                yield return TutorialManager.Instance.FadeIn(2f, UI.instance.BackCamera);
            }
        }

        public class Start_3 : GenericPhaseBase<SingleModePanel>
        {
            protected override IEnumerator _Do(SingleModePanel panel)
            {
                // Resets the panel to chapter 1, NPC 1, stage 1 and refreshes it before the steps.
                panel.curChapterIdx = 1;
                panel.curNpcIdx = 1;
                panel.curStageNum = 1;
                panel.ResetUI();

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                var scrollRects = panel.GetComponentsInChildren<ScrollRect>();
                foreach (var sr in scrollRects)
                    sr.enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                foreach (var sr in scrollRects)
                    sr.enabled = true;

                TutorialManager.Instance.UnblockInput();

                yield return 0;
            }
        }
    }
}
