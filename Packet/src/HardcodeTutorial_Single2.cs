/*
 * Runs the second single-mode stage tutorial, in which the player gets the stage's desired item
 * for free. The stage phase waits for the next button to hide. The shop and cart phases show zero
 * prices, and the cart phase stores the desired item in TutorialManager.freePurchaseStockId; the
 * next shop phase waits until that item is owned and then clears it. Single2_8 pauses rounds like
 * Single1_3. Single2_9, which later tutorials reuse, runs its steps only when the next-stage
 * button is usable, and waits for any of three result buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single2 : TutorialBase
    {
        public class Single2_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            /// <summary>
            /// Chapter 1, NPC 1, stage 2, female character, and the stage's first desired item not
            /// yet owned.
            /// </summary>
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                return panel.chapterIdx == 1 && panel.npcIdx == 1 && panel.stageNum == 2 &&
                       GameData.Character.gender == Gender.w &&
                       !GameData.Items.HaveItemByItemId(panel.stage.desireItems[0]);
            }

            /// <summary>
            /// Blocks no input: waits 0.5 s, then waits until the next button hides.
            /// </summary>
            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                yield return Util.WaitForSignal(() => !panel._btnNext.gameObject.activeInHierarchy);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }
        }
        
        public class Single2_2 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            protected override IEnumerator _Do(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                // Freezes both scroll views by path for the steps and restores them afterwards.
                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableMarker();
            }
        }


        public class Single2_4 : GenericPhaseBase<DesignShopPanel>
        {
            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Changes only the displayed cost text.
            /// </summary>
            private IEnumerator ChangeCostZero(DesignShopPanel panel)
            {
                panel._itemMakeCost.text = "0";
                yield return 0;
            }
        }

        public class Single2_5 : GenericPhaseBase<CartPanel>
        {
            protected override IEnumerator _Do(CartPanel panel)
            {
                // Set before the steps so Single2_6 can wait for this item to reach the inventory;
                // the active price labels are then shown as 0.
                TutorialManager.Instance.freePurchaseStockId = Def.singleModeDefinition
                    .GetStageInfo(1, 1, 2).desireItems[0];

                for (var i = 0; i < panel._priceObjs.Length; i++)
                {
                    if (panel._priceObjs[i].activeInHierarchy)
                        panel._priceObjs[i].GetComponentInChildren<Text>().text = "0";
                }

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single2_6 : GenericPhaseBase<DesignShopPanel>
        {
            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                //재고 리프레시 되는 것 기다림
                while (!GameData.Items.HaveItemByItemId(TutorialManager.Instance.freePurchaseStockId))
                    yield return 0;

                // After the item arrives, also waits for the design shop to be back on top before
                // blocking input.
                while (!(UI.GetTopPanelContext() is DesignShopPanel))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                // Cleared before the steps, once the item has been seen in the inventory.
                TutorialManager.Instance.freePurchaseStockId = string.Empty;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }


        public class Single2_8 : GenericPhaseBase<SingleShowCasePanel>
        {
            private bool stageWait;

            /// <summary>
            /// Same pause mechanism as Single1_3, on the showcase panel.
            /// </summary>
            protected override bool CheckSpecificCondition(SingleShowCasePanel panel)
            {
                return panel.photoTimeStart;
            }

            protected override IEnumerator _Do(SingleShowCasePanel panel)
            {
                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }

            private IEnumerator StopStage(SingleShowCasePanel panel)
            {
                stageWait = false;
                panel.WaitForNextRoundHandler = StageWait;
                yield break;
            }

            private bool StageWait()
            {
                return stageWait;
            }

            private IEnumerator ResumeStage(SingleShowCasePanel panel)
            {
                stageWait = true;
                panel.WaitForNextRoundHandler = null;
                yield return 0;
            }
        }

        public class Single2_9 : GenericPhaseBase<SingleModeStageResultPanel>
        {
            private bool isClickBtn;

            protected override bool CheckSpecificCondition(SingleModeStageResultPanel panel)
            {
                return panel.CheckUpPackShoppingBag(false);
            }

            /// <summary>
            /// Waits until the result panel is on top. The steps run only if the next-stage button
            /// is active and interactable; otherwise the phase ends after one frame without running
            /// any steps.
            /// </summary>
            protected override IEnumerator _Do(SingleModeStageResultPanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                while (!(UI.GetTopPanelContext() is SingleModeStageResultPanel))
                    yield return 0;

                if (panel._btnNextStage.gameObject.activeInHierarchy
                    && panel._btnNextStage.interactable)
                {
                    isClickBtn = false;
                    yield return TutorialManager.Instance.ExecutePhase(panel, this);
                    // Removes the listeners added by WaitForBtnClick; removing a listener that was
                    // never added does nothing.
                    panel._btnNextStage.onClick.RemoveListener(OnClickBtn);
                    panel._btnRetryStage.onClick.RemoveListener(OnClickBtn);
                    panel._btnSelectStage.onClick.RemoveListener(OnClickBtn);
                }
                else
                {
                    yield return 0;
                }
            }

            /// <summary>
            /// After one frame, adds OnClickBtn alongside the three buttons' own listeners, then
            /// waits until any of them is pressed.
            /// </summary>
            private IEnumerator WaitForBtnClick(SingleModeStageResultPanel panel)
            {
                yield return 0;
                panel._btnNextStage.onClick.AddListener(OnClickBtn);
                panel._btnRetryStage.onClick.AddListener(OnClickBtn);
                panel._btnSelectStage.onClick.AddListener(OnClickBtn);

                while (!isClickBtn)
                    yield return 0;
            }

            private void OnClickBtn()
            {
                isClickBtn = true;
            }
        }

        /// <summary>
        /// Uses the default phase flow; Single4_4 inherits it.
        /// </summary>
        public class Single2_7 : GenericPhaseBase<FashionShowMyBagPanel>
        {
        }
    }
}
