/*
 * Starts a tutorial on the fashion show bag, with the default phase flow, only for stages whose
 * recommended item list is not empty.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Single8 : TutorialBase
    {
        public class Single8_1 : GenericPhaseBase<FashionShowMyBagPanel>
        {
            protected override bool CheckSpecificCondition(FashionShowMyBagPanel panel)
            {
                return !panel.stage.recommendItems.IsNullOrEmpty();
            }
        }
    }
}
