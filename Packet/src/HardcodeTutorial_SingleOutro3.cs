/*
 * Runs the tutorial that leads from the single mode panel to getting the costume of
 * npcRequests[101]. The first phase forces a tap on the phone and then focuses the requested
 * costume. The shop, cart and make phases show zero prices and set
 * TutorialManager.freePurchaseStockId, first to the costume's first design source and later to the
 * costume itself. After each of those, the next shop or collection phase waits until the id is
 * owned and its panel is on top, then clears it. The remaining phases block input, wait and run
 * their steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class SingleOutro3 : TutorialBase
    {
        public class SingleOutro3_1 : GenericPhaseBase<SingleModePanel>
        {
            private bool clickItem;

            private Button itemButton;

            /// <summary>
            /// Static so the ownership test can be called without a phase instance; returns false
            /// as soon as either the design source or the costume is owned.
            /// </summary>
            public static bool CheckSpecificCondition()
            {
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

                return true;
            }

            /// <summary>
            /// Delegates to the static check and ignores the panel.
            /// </summary>
            protected override bool CheckSpecificCondition(SingleModePanel panel)
            {
                return CheckSpecificCondition();
            }

            protected override IEnumerator _Do(SingleModePanel panel)
            {
                TutorialManager.Instance.BlockInput();


                yield return new WaitForSeconds(1);
                clickItem = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
            }

            /// <summary>
            /// Unblocks input, masks and marks the phone child of _phoneObj, plays the looping
            /// touch sound and adds OnClickItem alongside the phone button's own listeners.
            /// </summary>
            private IEnumerator ForceClickPhone(SingleModePanel panel)
            {
                TutorialManager.Instance.UnblockInput();

                var targetRectTransform = panel._phoneObj.transform.Find("Phone") as RectTransform;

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
            /// Removes itself after the first tap and blocks input again.
            /// </summary>
            private void OnClickItem()
            {
                clickItem = true;
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.BlockInput();
                itemButton.onClick.RemoveListener(OnClickItem);
            }

            private bool WaitForClickItem(SingleModePanel panel)
            {
                return clickItem;
            }

            /// <summary>
            /// After one second, blocks input and masks and box-marks the first child of the
            /// requested item display.
            /// </summary>
            private IEnumerator WaitAndFocusTargetCostume(SingleModePanel panel)
            {
                yield return new WaitForSeconds(1);
                TutorialManager.Instance.BlockInput();

                var bounds = UIUtil.GetBoundOf(new RectTransform[]
                {
                    panel._npcRequestTargetItem.transform.GetChild(0) as RectTransform
                });

                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds);
            }
        }


        public class SingleOutro3_5 : GenericPhaseBase<DesignShopPanel>
        {
            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                TutorialManager.Instance.UnblockInput();
            }

            private IEnumerator ChangeCostZero(DesignShopPanel panel)
            {
                panel._itemMakeCost.text = "0";
                yield return 0;
            }
        }

        public class SingleOutro3_6 : GenericPhaseBase<CartPanel>
        {
            protected override IEnumerator _Do(CartPanel panel)
            {
                // Stores the costume's first design source id; SingleOutro3_7 waits until it is
                // owned.
                TutorialManager.Instance.freePurchaseStockId =
                    Def.stockDefinition
                        .mStockList[Def.singleModeDefinition.npcRequests[101].costume].designSources[0];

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

        public class SingleOutro3_7 : GenericPhaseBase<DesignShopPanel>
        {
            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                //재고 리프레시 되는 것 기다림
                while (!GameData.Items.HaveItemByItemId(TutorialManager.Instance.freePurchaseStockId))
                    yield return 0;

                // Also waits for the design shop to return to the top before the steps.
                while (!(UI.GetTopPanelContext() is DesignShopPanel))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.freePurchaseStockId = string.Empty;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class SingleOutro3_8 : GenericPhaseBase<CostumeMakePanel>
        {
            protected override IEnumerator _Do(CostumeMakePanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.5f);

                // The costume itself now becomes the free purchase, which SingleOutro3_9 waits
                // for; the price label shows 0.
                TutorialManager.Instance.freePurchaseStockId =
                    Def.singleModeDefinition.npcRequests[101].costume;

                panel._labelPrice.text = "0";

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class SingleOutro3_9 : GenericPhaseBase<CollectionViewPanel>
        {
            protected override IEnumerator _Do(CollectionViewPanel panel)
            {
                //재고 리프레시 되는 것 기다림
                while (!GameData.Items.HaveItemByItemId(TutorialManager.Instance.freePurchaseStockId))
                    yield return 0;

                while (!(UI.GetTopPanelContext() is CollectionViewPanel))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.freePurchaseStockId = string.Empty;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class SingleOutro3_10 : GenericPhaseBase<CostumeMakePanel>
        {
            protected override IEnumerator _Do(CostumeMakePanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.5f);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }


        public class SingleOutro3_11 : GenericPhaseBase<SingleModePanel>
        {
            protected override IEnumerator _Do(SingleModePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.BlockInput();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class SingleOutro3_12 : GenericPhaseBase<SingleModePanel>
        {
            protected override IEnumerator _Do(SingleModePanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(1);

                TutorialManager.Instance.BlockInput();

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }
    }
}
