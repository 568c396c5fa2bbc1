/*
 * Starts the character creation tutorial on the character select panel, with the default phase
 * flow, only while the player has no characters.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class CharacterCreate : TutorialBase
    {
        public class CharacterCreate_1 : GenericPhaseBase<CharacterSelectPanel>
        {
            protected override bool CheckSpecificCondition(CharacterSelectPanel panel)
            {
                return GameData.MyCharacters.Count == 0;
            }
        }
    }
}
