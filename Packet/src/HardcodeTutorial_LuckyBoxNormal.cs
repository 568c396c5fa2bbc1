/*
 * Runs the lucky box tutorial from the shop into the lucky box shop. The first phase grants one
 * gacha ticket before the default flow, and the second takes one back after its flow, tagging the
 * shop panel with a TutorialId in the meantime. The last phase waits until no modal panel deeper
 * than canvas depth 1 is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class LuckyBoxNormal : TutorialBase
    {
        public class LuckyBoxNormal_1 : GenericPhaseBase<ShoppingPanel>
        {
            protected override IEnumerator _Do(ShoppingPanel panel)
            {
                // The ticket added here is taken back by LuckyBoxNormal_2 after its phase.
                ++GameData.Account.gachaTicket;
                yield return base._Do(panel);
            }
        }

        public class LuckyBoxNormal_2 : GenericPhaseBase<LuckyBoxShopPanel>
        {
            protected override IEnumerator _Do(LuckyBoxShopPanel panel)
            {
                panel.TutorialId = "LuckyBoxNormal";
                yield return base._Do(panel);
                --GameData.Account.gachaTicket;
                panel.TutorialId = null;
            }
        }

        public class LuckyBoxNormal_3 : GenericPhaseBase<SimpleRewardGetPanel>
        {
            /// <summary>
            /// Returns at once: this phase blocks no input, freezes no scroll views and does not
            /// call ExecutePhase.
            /// </summary>
            protected override IEnumerator _Do(SimpleRewardGetPanel panel)
            {
                yield break;
            }
        }

        public class LuckyBoxNormal_4 : GenericPhaseBase<LuckyBoxShopPanel>
        {
            /// <summary>
            /// Accepts only when no ModalPanel has a CanvasDepth above 1; the loop stops at the
            /// first one it finds.
            /// </summary>
            protected override bool CheckSpecificCondition(LuckyBoxShopPanel panel)
            {
                var ret = false;
                var all = UI.GetAllPanelContexts();
                foreach (var p in all)
                {
                    if (p is ModalPanel && p.CanvasDepth > 1)
                    {
                        ret = true;
                        break;
                    }
                }

                return !ret;
            }
        }
    }
}
