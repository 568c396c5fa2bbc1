/*
 * Runs the first single-mode stage tutorial for a female character across the stage panel, the
 * fashion show bag, the fashion battle and the reward panel. The stage phase rings the start
 * button and waits for the panel to close. The bag phase forces a tap on the first item, then
 * shows or hides a ring on the start button, following the required-part check, until the panel
 * closes. The battle phase lets steps pause and resume rounds through the panel's
 * WaitForNextRoundHandler, and the last phase reuses Single2's result phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single1 : TutorialBase
    {
        public class Single1_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            /// <summary>
            /// Chapter 1, NPC 1, stage 1, female character, and only while the next button is
            /// hidden.
            /// </summary>
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                return panel.chapterIdx == 1 && panel.npcIdx == 1 && panel.stageNum == 1 &&
                       GameData.Character.gender == Gender.w && !panel._btnNext.gameObject.activeInHierarchy;
            }

            /// <summary>
            /// Never calls ExecutePhase; if the start button is missing it only unblocks input.
            /// </summary>
            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                var startButtonTransform = panel.transform.Find("ui/Btn-Start") as RectTransform;
                if (startButtonTransform != null)
                {
                    yield return new WaitForSeconds(0.5f);

                    TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.ring,
                        UIUtil.GetBoundOf(new RectTransform[] {startButtonTransform}));
                    TutorialManager.Instance.UnblockInput();
                    // Waits until the panel is destroyed or inactive before removing the ring.
                    yield return Util.WaitForSignal(() => panel == null || !panel.IsActive());
                    TutorialManager.Instance.DisableMarker();
                }
                else
                {
                    TutorialManager.Instance.UnblockInput();
                }
            }
        }

        public class Single1_2 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            /// <summary>
            /// Set by OnClickItem and read by the WaitForClickItem signal; reset at the start of
            /// _Do.
            /// </summary>
            private bool clickItem;

            private Button itemButton;

            private bool successAllCategorySelect;

            protected override IEnumerator _Do(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                clickItem = false;
                successAllCategorySelect = false;

                // Freezes the category and item scroll views by path so the forced item stays in
                // place.
                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableMarker();
            }

            /// <summary>
            /// Polls each frame until grid item 0 exists. It then unblocks input, masks and marks
            /// the item, plays the looping touch sound and adds OnClickItem as an extra listener,
            /// so the item's own click behavior still runs.
            /// </summary>
            private IEnumerator WaitRefreshListAndSetForceClick(FashionShowMyBagPanel panel)
            {
                RectTransform targetRectTransform = null;
                while (targetRectTransform == null)
                {
                    targetRectTransform =
                        panel.transform.Find("costumeObj/Panel_item/Scroll View/Grid_item/0") as RectTransform;
                    yield return 0;
                }

                TutorialManager.Instance.UnblockInput();

                var bounds = UIUtil.GetBoundOf(new RectTransform[] {targetRectTransform});

                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.finger, bounds);
                SoundManager.PlayLoop("ForceTouchNoti");

                itemButton = targetRectTransform.GetComponent<Button>();
                itemButton.onClick.AddListener(OnClickItem);

                yield return 0;
            }

            /// <summary>
            /// Fires once: it removes itself, clears the marker and mask, and blocks input for the
            /// next step.
            /// </summary>
            private void OnClickItem()
            {
                clickItem = true;
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.BlockInput();
                itemButton.onClick.RemoveListener(OnClickItem);
            }

            private bool WaitForClickItem(FashionShowMyBagPanel panel)
            {
                return clickItem;
            }

            /// <summary>
            /// Unfreezes the scroll views and lets the player dress freely. The loop runs until the
            /// panel is inactive, showing the start-button ring when
            /// EnsureRequiredPartForFashionShow passes and removing it when the check stops
            /// passing. Satisfied limits this to one call per change rather than one per frame.
            /// </summary>
            private IEnumerator SelectAllCategory(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.UnblockInput();
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();

                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;

                var startBtn = panel.transform.Find("costumeObj/Panel_top/Back_02/start Button").GetComponent<Button>();
                var Satisfied = false;

                while (panel.IsActive())
                {
                    if (panel.EnsureRequiredPartForFashionShow())
                    {
                        if (!Satisfied)
                        {
                            TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.ring,
                                UIUtil.GetBoundOf(new RectTransform[] {startBtn.GetComponent<RectTransform>()}),
                                null, false);
                            Satisfied = true;
                        }
                    }
                    else if (Satisfied)
                    {
                        TutorialManager.Instance.DisableMarker();
                        Satisfied = false;
                    }

                    yield return 0;
                }
            }
        }

        public class Single1_3 : GenericPhaseBase<SingleFashionBattlePanel>
        {
            private bool stageWait;

            protected override bool CheckSpecificCondition(SingleFashionBattlePanel panel)
            {
                // Accepted once the panel reports that photo time has started.
                return panel.photoTimeStart;
            }

            /// <summary>
            /// Only runs ExecutePhase: there is no input block and no scroll freeze.
            /// </summary>
            protected override IEnumerator _Do(SingleFashionBattlePanel panel)
            {
                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }

            /// <summary>
            /// Installs StageWait as the panel's round-wait handler; it returns false until
            /// ResumeStage sets the flag, and ResumeStage also removes the handler.
            /// </summary>
            private IEnumerator StopStage(SingleFashionBattlePanel panel)
            {
                stageWait = false;
                panel.WaitForNextRoundHandler = StageWait;
                yield break;
            }

            private bool StageWait()
            {
                return stageWait;
            }


            private IEnumerator ResumeStage(SingleFashionBattlePanel panel)
            {
                stageWait = true;
                panel.WaitForNextRoundHandler = null;
                yield return 0;
            }
        }

        public class Single1_4 : GenericPhaseBase<SimpleRewardGetPanel>
        {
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
            /// Masks and box-marks the reward item group.
            /// </summary>
            private IEnumerator FocusMaterialReward(SimpleRewardGetPanel panel)
            {
                var bounds = UIUtil.GetBoundOf(new RectTransform[] { panel._rewardGroupTypeItems.transform as RectTransform });
                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds);
                yield return 0;
            }
        }

        /// <summary>
        /// Inherits Single2_9's behavior; its own type name selects its definition.
        /// </summary>
        public class Single1_5 : Single2.Single2_9
        {
        }
    }
}
