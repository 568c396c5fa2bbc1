/*
 * Runs the third single-mode stage tutorial around one fixed stock item id. The stage phase starts
 * when that item is not owned. The shop phase centers and marks the item, waits for a tap and
 * shows its make cost as 0. The cart phase stores the id in TutorialManager.freePurchaseStockId
 * and zeroes the prices, and the next shop phase waits until the item is owned before clearing it.
 * The last phase reuses Single2_9.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single3 : TutorialBase
    {
        public class Single3_1 : GenericPhaseBase<SingleModeStagePanel>
        {
            protected override bool CheckSpecificCondition(SingleModeStagePanel panel)
            {
                // Chapter 1, NPC 1, stage 3, female character, and the fixed item not yet owned.
                return panel.chapterIdx == 1 && panel.npcIdx == 1 && panel.stageNum == 3 &&
                       GameData.Character.gender == Gender.w &&
                       !GameData.Items.HaveItemByItemId("w_cm036f(ub)");
            }

            protected override IEnumerator _Do(SingleModeStagePanel panel)
            {
                yield return new WaitForSeconds(0.5f);

                yield return Util.WaitForSignal(() => !panel._btnNext.gameObject.activeInHierarchy);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);
            }
        }

        public class Single3_2 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            protected override IEnumerator _Do(FashionShowMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);


                panel.transform.Find("costumeObj/Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("costumeObj/Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.DisableMarker();
            }
        }

        public class Single3_3 : GenericPhaseBase<DesignShopPanel>
        {
            /// <summary>
            /// Reset in _Do. clickItem is set by OnClickItem; showPurchaseBtn is set only after
            /// ForceSelectCostume finishes its post-tap work.
            /// </summary>
            private bool clickItem;
            private bool showPurchaseBtn;
            private Button itemButton;

            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                panel.transform.Find("Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = false;
                panel.transform.Find("Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = false;

                clickItem = false;
                showPurchaseBtn = false;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel.transform.Find("Panel_category/Scroll View").GetComponent<ScrollRect>().enabled = true;
                panel.transform.Find("Panel_item/Scroll View").GetComponent<ScrollRect>().enabled = true;

                TutorialManager.Instance.UnblockInput();

                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.DisableMarker();
            }

            /// <summary>
            /// Scans the shop items for the fixed stock id, centers the first match and waits for
            /// it to settle. It then unblocks input and marks the grid child named by that index,
            /// adding OnClickItem as an extra listener. After the tap it waits 0.5 s, shows the
            /// make cost as 0, blocks input and sets showPurchaseBtn.
            /// </summary>
            private IEnumerator ForceSelectCostume(DesignShopPanel panel)
            {
                for (var i = 0; i < panel.items.Count; i++)
                {
                    var data = (StockListItemUIAdapter) panel.items[i];
                    if (data.GetStockId() == "w_cm036f(ub)")
                    {
                        panel.items.GetComponent<UIGridEx>().SetCenterItemByIndex(i);

                        yield return new WaitForSeconds(0.5f);

                        var targetRectTransform =
                            panel.items.transform.Find(i.ToString()) as RectTransform;

                        TutorialManager.Instance.UnblockInput();

                        var bounds = UIUtil.GetBoundOf(new RectTransform[] {targetRectTransform});

                        TutorialManager.Instance.EnableFocusMask(bounds, false);
                        TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.box, bounds);
                        TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.finger, bounds);
                        SoundManager.PlayLoop("ForceTouchNoti");

                        itemButton = targetRectTransform.GetComponent<Button>();
                        itemButton.onClick.AddListener(OnClickItem);
                        break;
                    }
                }

                while (!clickItem)
                    yield return 0;

                yield return new WaitForSeconds(0.5f);

                panel._itemMakeCost.text = "0";

                TutorialManager.Instance.BlockInput();

                showPurchaseBtn = true;
            }

            private void OnClickItem()
            {
                clickItem = true;
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.BlockInput();
                itemButton.onClick.RemoveListener(OnClickItem);
            }

            /// <summary>
            /// Returns showPurchaseBtn, so the signal fires only after ForceSelectCostume has
            /// finished its post-tap work, not on the tap itself.
            /// </summary>
            private bool WaitForClickItem(DesignShopPanel panel)
            {
                return showPurchaseBtn;
            }
        }

        public class Single3_4 : GenericPhaseBase<CartPanel>
        {
            protected override IEnumerator _Do(CartPanel panel)
            {
                // Read by Single3_5, which waits until the item is owned.
                TutorialManager.Instance.freePurchaseStockId = "w_cm036f(ub)";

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


        public class Single3_5 : GenericPhaseBase<DesignShopPanel>
        {
            protected override IEnumerator _Do(DesignShopPanel panel)
            {
                //재고 리프레시 되는 것 기다림
                while (!GameData.Items.HaveItemByItemId(TutorialManager.Instance.freePurchaseStockId))
                    yield return 0;

                while (!(UI.GetTopPanelContext() is DesignShopPanel))
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                yield return new WaitForSeconds(0.5f);

                TutorialManager.Instance.freePurchaseStockId = string.Empty;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Single3_7 : Single2.Single2_9
        {
        }
    }
}
