/*
 * Starts the roulette tutorial on the roulette get panel when a friend roulette can be received.
 * Its named coroutine shows the panel's go-to-messenger guide, and its signal reads the panel's
 * isRouletteReceived flag; everything else is the default phase flow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Roulette : TutorialBase
    {
        public class Roulette_1 : GenericPhaseBase<RouletteGetPanel>
        {
            protected override bool CheckSpecificCondition(RouletteGetPanel panel)
            {
                return GameData.Account.rouletteInfo.IsFriendRouletteGettable();
            }


            private IEnumerator ShowGoMessengerTutorial(RouletteGetPanel panel)
            {
                panel.ShowGoMessengerTutorial();

                yield break;
            }


            private bool CheckRouletteReceived(RouletteGetPanel panel)
            {
                return panel.isRouletteReceived;
            }
        }
    }
}
