/*
 * Starts the monthly VIP reward tutorial on the asset purchase dialog, with the default phase
 * flow, only while its gem group is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class MonthlyVipReward : TutorialBase
    {
        public class MonthlyVipReward_1 : GenericPhaseBase<AssetPurchaseDialog>
        {
            protected override bool CheckSpecificCondition(AssetPurchaseDialog panel)
            {
                return panel._gemGroup.activeInHierarchy;
            }
        }
    }
}
