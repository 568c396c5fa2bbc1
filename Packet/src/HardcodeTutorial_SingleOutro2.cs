/*
 * Starts a tutorial, with the default phase flow, on the outro panel of stage 1-1-5 for a female
 * character who owns neither the costume of npcRequests[101] nor its first design source.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class SingleOutro2 : TutorialBase
    {
        public class SingleOutro2_1 : GenericPhaseBase<SingleModeStageOutroPanel>
        {
            protected override bool CheckSpecificCondition(SingleModeStageOutroPanel panel)
            {
                // Same ownership checks as SingleOutro1_1, applied on the outro panel itself.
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

                return panel.chapterIdx == 1 && panel.npcIdx == 1 && panel.stageNum == 5 &&
                       GameData.Character.gender == Gender.w;
            }
        }
    }
}
