/*
 * Runs the costume making tutorial for stage 1-2-1, using the recipe of the stage's first desired
 * item. The first make phase refreshes the panel from a temporary inventory that lacks the
 * recipe's first material. The stage enter phase turns the auto button into a tutorial reward of
 * that material, and the next phase waits until the material is held. The second make phase
 * refreshes the panel from a complete temporary inventory, marks the item as the free purchase and
 * shows its price as 0. The collection phase then waits for the item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single5 : TutorialBase
    {
        public class Single5_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                // Chapter 1, NPC 2, stage 1, female character, and the first desired item not yet
                // owned.
                return panel.chapterIdx == 1 && panel.npcIdx == 2 && panel.stageNum == 1 &&
                       GameData.Character.gender == Gender.w &&
                       !GameData.Items.HaveItemByItemId(panel.stage.desireItems[0]);
            }

            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                yield return Util.WaitForSignal(() => !panel._btnNext.gameObject.activeInHierarchy);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }
        }

        public class Single5_4 : GenericPhaseBase<CostumeMakePanel>
        {
            protected override IEnumerator _Do(CostumeMakePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                // Refreshes the panel from a temporary inventory that holds the recipe materials
                // from index 1 onward, each at its recipe quantity, then puts the saved inventory
                // back. For a recipe of A×2, B×1, C×3 the panel sees only B×1 and C×3; A is the
                // material that Single5_6's auto button awards.
                var org = GameData.Materials.Clone();
                GameData.Materials.Clear();
                var matarials = Def.stockDefinition
                    .mStockList[Def.singleModeDefinition.GetStageInfo(1, 2, 1).desireItems[0]].materials;
                for (var i = 1; i < matarials.Count; i++)
                {
                    GameData.Materials.Add(matarials[i].materialId, matarials[i].qty);
                }

                panel.UpdateUI();
                GameData.Materials = org;

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();


                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }


        public class Single5_6 : GenericPhaseBase<SingleModeStageEnterDialog>
        {
            protected override IEnumerator _Do(SingleModeStageEnterDialog panel)
            {
                // The auto button is found by path and forced to be interactable.
                var autoBtn = panel.transform.Find("normal/AutoBtns/Auto x1 Button").GetComponent<Button>();
                autoBtn.interactable = true;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                // The auto button's listeners are replaced for the steps: a tap only opens a
                // reward panel for the recipe's first material and quantity, tagged as a tutorial
                // reward. The originals are restored after the phase.
                var orgAutoBtnHandler = autoBtn.onClick;
                autoBtn.onClick = new Button.ButtonClickedEvent();
                autoBtn.onClick.AddListener(() =>
                {
                    var aotoReward =
                        Def.stockDefinition.mStockList[Def.singleModeDefinition.GetStageInfo(1, 2, 1).desireItems[0]]
                            .materials[0];
                    var reward = CReward.createMaterialReward(aotoReward.materialId, aotoReward.qty);
                    UI.Appear<SimpleRewardGetPanel>(
                        p => p.Init(new List<CReward>() {reward}, RewardFromType.Tutorial, true), null, null, true);
                });

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();

                autoBtn.onClick = orgAutoBtnHandler;
            }
        }

        public class Single5_7 : GenericPhaseBase<SingleModeStageEnterDialog>
        {
            protected override IEnumerator _Do(SingleModeStageEnterDialog panel)
            {
                // Polls until the recipe's first material is in the inventory, then until the
                // enter dialog is back on top.
                while (GameData.Materials.GetCnt(
                    Def.stockDefinition.mStockList[Def.singleModeDefinition.GetStageInfo(1, 2, 1).desireItems[0]]
                        .materials[0].materialId) == 0)
                {
                    yield return 0;
                }

                //모달 돌아올 때 기다림
                while (!(UI.GetTopPanelContext() is SingleModeStageEnterDialog))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single5_8 : GenericPhaseBase<CostumeMakePanel>
        {
            protected override IEnumerator _Do(CostumeMakePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                //만들 수 있었다고 치고 체크를 꺼버림
                var org = GameData.Materials.Clone();
                GameData.Materials.Clear();

                var matarials = Def.stockDefinition
                    .mStockList[Def.singleModeDefinition.GetStageInfo(1, 2, 1).desireItems[0]].materials;

                // Unlike Single5_4, this loop starts at 0, so the panel is refreshed with every
                // recipe material at full quantity before the real inventory is put back.
                for (var i = 0; i < matarials.Count; i++)
                {
                    GameData.Materials.Add(matarials[i].materialId, matarials[i].qty);
                }

                panel.UpdateUI();

                GameData.Materials = org;

                // Marks the desired item as the free purchase that Single5_9 waits for, and shows
                // the price as 0.
                TutorialManager.Instance.freePurchaseStockId =
                    Def.singleModeDefinition.GetStageInfo(1, 2, 1).desireItems[0];

                panel._labelPrice.text = "0";

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single5_9 : GenericPhaseBase<CollectionViewPanel>
        {
            protected override IEnumerator _Do(CollectionViewPanel panel)
            {
                //재고 리프레시 되는 것 기다림
                while (!GameData.Items.HaveItemByItemId(TutorialManager.Instance.freePurchaseStockId))
                    yield return 0;

                // After the item arrives, also waits for the collection view to be on top.
                while (!(UI.GetTopPanelContext() is CollectionViewPanel))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                // Cleared once the item has been seen in the inventory.
                TutorialManager.Instance.freePurchaseStockId = string.Empty;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single5_10 : GenericPhaseBase<CostumeMakePanel>
        {
            protected override IEnumerator _Do(CostumeMakePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single5_12 : Single2.Single2_9
        {
        }
    }
}
