/*
 * Runs the dye tutorial for stage 1-1-4 when the player owns a fixed item that does not yet meet
 * the stage's first bonus condition whose id starts with "co". The bag phase freezes the costume
 * and dye scroll views, forces a tap on that item and shows scripted avatar steps. It then lets
 * the player pick a color, with the dye button replaced so that it dyes only while the panel
 * reports that condition met and otherwise shows a message over a curtain. The dye confirm phase
 * shows a zero cost, and the last two phases reuse Single2_7 and Single2_9.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single4 : TutorialBase
    {
        public class Single4_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                // Rejects anything other than chapter 1, NPC 1, stage 4 for a female character who
                // owns the item.
                if (panel.chapterIdx != 1 || panel.npcIdx != 1 || panel.stageNum != 4)
                    return false;
                if (GameData.Character.gender != Gender.w)
                    return false;
                if (!GameData.Items.HaveItemByItemId("w_cm036f(ub)"))
                    return false;

                //튜토리얼용 조건 맞는지 체크

                var stage = panel.stage;
                // Uses the taste-catch stage named by the stage's first tc entry and takes its
                // first bonus condition whose id starts with "co"; if there is none, the phase is
                // rejected.
                TasteCatchStagePrototype ts = Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]];
                TasteCatchConditionPrototype cond = null;
                for (int i = 0; i < ts.bonusScore.Count; i++)
                {
                    if (ts.bonusScore[i].cond.StartsWith("co"))
                    {
                        cond = Def.tasteCatchDefinition.conditions[ts.bonusScore[i].cond];
                        break;
                    }
                }

                if (cond == null)
                    return false;

                var costumeInfo = GameData.Items.GetItemByItemId("w_cm036f(ub)").GetCostumeInfo();
                // Accepted only when the owned costume does not yet satisfy that condition.
                if (Def.costumeDefinition.IsConditionSatisfied(costumeInfo, cond))
                    return false;

                return true;
            }

            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                yield return Util.WaitForSignal(() => !panel._btnNext.gameObject.activeInHierarchy);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }
        }

        public class Single4_2 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            private bool clickItem;
            private bool successSelectColor;

            private Button itemButton;

            /// <summary>
            /// Input is blocked again after the wait, and four scroll views (costume and dye,
            /// category and item) are frozen by path for the steps.
            /// </summary>
            protected override IEnumerator _Do(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                clickItem = false;
                successSelectColor = false;

                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("dyeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("dyeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("dyeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("dyeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.DisableMarker();
            }

            /// <summary>
            /// Rescans every frame until the item is found and its grid child exists. The inner
            /// loop does not stop at the first match, so when several entries carry the id, the
            /// last one is centered and marked. It then unblocks input, marks the child, plays the
            /// touch sound and adds OnClickItem as an extra listener.
            /// </summary>
            private IEnumerator WaitRefreshListAndSetForceClick(FashionShowMyBagPanel panel)
            {
                RectTransform targetRectTransform = null;

                while (targetRectTransform == null)
                {
                    for (var i = 0; i < panel.items.Count; i++)
                    {
                        var data = (StockListItemUIAdapter) panel.items[i];
                        if (data.GetStockId() == "w_cm036f(ub)")
                        {
                            panel.items.GetComponent<UIGridEx>().SetCenterItemByIndex(i);

                            targetRectTransform =
                                panel.transform.Find("costumeObj/Panel_item/Scroll View/Grid_item/" +
                                                     i) as RectTransform;
                        }
                    }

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
            /// Fires once, like the other forced-tap handlers: removes itself, clears the focus and
            /// blocks input.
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
            /// Hides the status bar for the avatar sequence; HideDyeTutoAvatar shows it again, so
            /// the two must be paired.
            /// </summary>
            private IEnumerator ShowDyeTutoAvatar0(FashionShowMyBagPanel panel)
            {
                UI.HideStatusBar();
                yield return panel.ShowDyeTutoAvatar(0);
            }

            private IEnumerator ShowDyeTutoAvatar1(FashionShowMyBagPanel panel)
            {
                yield return panel.ShowDyeTutoAvatar(1);
            }

            private IEnumerator ShowDyeTutoAvatar2(FashionShowMyBagPanel panel)
            {
                yield return panel.ShowDyeTutoAvatar(2);
            }

            private IEnumerator ShowDyeTutoAvatar3(FashionShowMyBagPanel panel)
            {
                yield return panel.ShowDyeTutoAvatar(3);
            }

            private IEnumerator ShowDyeTutoAvatar4(FashionShowMyBagPanel panel)
            {
                yield return panel.ShowDyeTutoAvatar(4);
            }

            private IEnumerator HideDyeTutoAvatar(FashionShowMyBagPanel panel)
            {
                yield return panel.HideDyeTutoAvatar();
                UI.ShowStatusBar();
            }

            /// <summary>
            /// Waits for the dye object to become active, then re-applies the input block in the
            /// same frame.
            /// </summary>
            private IEnumerator ReBlockInput(FashionShowMyBagPanel panel)
            {
                while (!panel.transform.Find("dyeObj").gameObject.activeInHierarchy)
                    yield return 0;
                TutorialManager.Instance.UnblockInput();
                TutorialManager.Instance.BlockInput();

                yield return 0;
            }

            /// <summary>
            /// Unfreezes all four scroll views and replaces the dye button's listeners. A tap while
            /// Satisfied restores the original listeners, calls OnClickDye and sets
            /// successSelectColor. Any other tap fades in the curtain through Util.RollUp, shows a
            /// localized message and disables the avatar's BoxCollider2D until the message closes.
            /// </summary>
            private IEnumerator SelectGoodColor(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.UnblockInput();
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();

                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("dyeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("dyeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                var Satisfied = false;

                var button = panel.transform.Find("dyeObj/Panel_top/Back-Dye/Btn-Dye").GetComponent<Button>();
                var backupListner = button.onClick;
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() =>
                {
                    if (Satisfied)
                    {
                        button.onClick = backupListner;
                        panel.OnClickDye();
                        successSelectColor = true;
                    }
                    else
                    {
                        TutorialManager.Instance._curtain.gameObject.SetActive(true);
                        Util.RollUp(TutorialManager.Instance, 0.5f, 0f, 0.5f,
                            v => TutorialManager.Instance._curtain.alpha = v);

                        TutorialManager.Instance.ShowMessage(ST.Get("tutorialText_Single5_2_1"), Vector3.zero, () =>
                        {
                            TutorialManager.Instance._curtain.alpha = 0f;
                            TutorialManager.Instance._curtain.gameObject.SetActive(false);
                            panel._shopPreviewAvatarRectScript.GetComponent<BoxCollider2D>().enabled = true;
                        });

                        panel._shopPreviewAvatarRectScript.GetComponent<BoxCollider2D>().enabled = false;
                    }
                });

                // Index of the first "co" bonus condition in the same taste-catch stage that
                // Single4_1 checked; stays 0 if no id starts with it.
                var checkCondIdx = 0;

                var stage = panel.stage;
                TasteCatchStagePrototype ts = Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]];

                for (int i = 0; i < ts.bonusScore.Count; i++)
                {
                    if (ts.bonusScore[i].cond.StartsWith("co"))
                    {
                        checkCondIdx = i;
                        break;
                    }
                }

                // Each frame, the ring on the dye button follows IsSatisfiedFashionShowCondition
                // for that index and changes only when the result changes; the loop, and with it
                // the coroutine, ends when the dye succeeds.
                while (!successSelectColor)
                {
                    if (panel.IsSatisfiedFashionShowCondition(checkCondIdx))
                    {
                        if (!Satisfied)
                        {
                            TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.ring,
                                UIUtil.GetBoundOf(new RectTransform[] {button.GetComponent<RectTransform>()}),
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

            /// <summary>
            /// Signal on the same flag that ends SelectGoodColor's loop.
            /// </summary>
            private bool WaitForSuccess(FashionShowMyBagPanel panel)
            {
                return successSelectColor;
            }
        }

        public class Single4_3 : GenericPhaseBase<DyeConfirmPanel>
        {
            protected override IEnumerator _Do(DyeConfirmPanel panel)
            {
                // Shows the dye cost as 0 before the steps.
                panel._labelCost.text = "0";

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        /// <summary>
        /// These phases inherit the reused phases but keep their own type names for definition
        /// lookup.
        /// </summary>
        public class Single4_4 : Single2.Single2_7
        {
        }

        public class Single4_5 : Single2.Single2_9
        {
        }
    }
}
