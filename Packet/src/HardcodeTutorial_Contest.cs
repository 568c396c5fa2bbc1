/*
 * Runs the contest tutorial across three panels by swapping each panel's handlers for tutorial
 * versions: the tutorial schedule replaces the loaded contest info, a tutorial game room replaces
 * the participation handler, and a tutorial processor drives the final election panel. Each _Do
 * saves the originals, runs ExecutePhase and then puts them back. The final phase's named
 * coroutines start dummy-player loading and contest loading, and its signals read flags that panel
 * callbacks set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Contest : TutorialBase
    {
        /// <summary>
        /// Puts the tutorial definition's contest schedule into ContestGameData and sets the expiry
        /// to one hour after Util.SyncUtcNow.
        /// </summary>
        public static void LoadTutorialContestInfo(DateTime appliedDtm)
        {
            var contestScheduleProtoCopy = Def.tutorialDefinition.contestSchedule;
            Singleton<ContestGameData>.instance.Proto = contestScheduleProtoCopy;
            Singleton<ContestGameData>.instance.ContestExpireDtm = Util.SyncUtcNow.AddHours(1);
        }

        public class Contest_1 : GenericPhaseBase<ContestMainPanel>
        {
            /// <summary>
            /// Replaces the default flow, so no scroll views are frozen here; the original info
            /// handler is restored once the steps finish.
            /// </summary>
            protected override IEnumerator _Do(ContestMainPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                panel.isTutorialMode = true;

                var loadContestInfoHandlerBackup = panel.loadContestInfoHandler;
                panel.loadContestInfoHandler = LoadTutorialContestInfo;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel.loadContestInfoHandler = loadContestInfoHandlerBackup;

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Contest_2 : GenericPhaseBase<ContestMyBagPanel>
        {
            protected override IEnumerator _Do(ContestMyBagPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                var loadContestInfoHandlerBackup = panel.loadContestInfoHandler;
                var contestParticipationHandlerBackup = panel.contestParticipationHandler;

                panel.loadContestInfoHandler = LoadTutorialContestInfo;

                // The participation handler passes an always-true predicate to the template,
                // together with a callback that marks the contest as playing, installs a tutorial
                // game room built from the panel's costumes and shows it.
                panel.contestParticipationHandler =
                    () => panel.ContestParticipationTemplateFunc(() => true, simpleCostumeInfo =>
                    {
                        Singleton<ContestGameData>.instance.IsPlaying = true;
                        Singleton<ContestGameData>.instance.UpdateGameRoom(
                            CContestGameRoom.GetTutorialGameRoom(panel.gameDataProvider.Costumes));
                        panel.AppearGameRoom();
                    });

                panel.initCategoryIndexForTutorial = 0;

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                // Both handlers are put back only after ExecutePhase returns.
                panel.loadContestInfoHandler = loadContestInfoHandlerBackup;
                panel.contestParticipationHandler = contestParticipationHandlerBackup;

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Contest_3 : GenericPhaseBase<ContestFinalElectionPanel>
        {
            /// <summary>
            /// Set to true by the panel callbacks installed in _Do; CheckDimmerEnabled and
            /// CheckWaitingTimeDone read them.
            /// </summary>
            private bool dimmerEnabled;
            private bool waitingTimeDone;

            protected override IEnumerator _Do(ContestFinalElectionPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                var contestProcessorBackup = panel.contestProcessor;
                // The tutorial processor replaces the panel's contest processor for the whole
                // phase, and the saved processor is restored afterwards.
                panel.contestProcessor = new TutorialContestProcessor(panel);

                panel.onDimmerEnabled = () => { dimmerEnabled = true; };
                panel.onWaitingTimeDone = () => { waitingTimeDone = true; };

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel.contestProcessor = contestProcessorBackup;
                // Clearing the callbacks stops later panel events from writing into this phase's
                // flags.
                panel.onDimmerEnabled = null;
                panel.onWaitingTimeDone = null;

                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Setting and clearing panel.DelayGameStart are separate named steps, so the hold can
            /// begin and end at different points of the phase.
            /// </summary>
            private IEnumerator DelayGameStartOn(ContestFinalElectionPanel panel)
            {
                panel.DelayGameStart = true;
                yield break;
            }

            private IEnumerator DelayGameStartOff(ContestFinalElectionPanel panel)
            {
                panel.DelayGameStart = false;
                yield break;
            }

            /// <summary>
            /// Starts the load on the shared UICoroutineExecutor and returns at once, so the step
            /// does not wait for it; CheckFirstUserLoaded tracks the progress instead.
            /// </summary>
            private IEnumerator LoadFirstDummyPlayer(ContestFinalElectionPanel panel)
            {
                MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(panel.LoadFirstDummyPlayer());
                yield break;
            }

            /// <summary>
            /// Starts the rest of the dummy players in the same way and returns at once.
            /// </summary>
            private IEnumerator LoadRemainingDummyPlayers(ContestFinalElectionPanel panel)
            {
                MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(panel.LoadRemainingDummyPlayers());
                yield break;
            }

            /// <summary>
            /// Unblocks input first, then starts contest loading with the game room already stored
            /// in ContestGameData.
            /// </summary>
            private IEnumerator StartContestLoading(ContestFinalElectionPanel panel)
            {
                TutorialManager.Instance.UnblockInput();
                Singleton<ContestGameData>.instance.StartContestLoading(Singleton<ContestGameData>.instance.GameRoom);

                yield break;
            }

            /// <summary>
            /// Runs panel.TutorialEnd on the shared executor without waiting for it to finish.
            /// </summary>
            private IEnumerator TutorialEnd(ContestFinalElectionPanel panel)
            {
                MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(panel.TutorialEnd());

                yield break;
            }

            private bool CheckDimmerEnabled(ContestFinalElectionPanel panel)
            {
                return dimmerEnabled;
            }

            /// <summary>
            /// True only while exactly two player icons exist; once more icons arrive the equality
            /// check fails.
            /// </summary>
            private bool CheckFirstUserLoaded(ContestFinalElectionPanel panel)
            {
                return panel._playerIconManager.GetIconCount() == 2;
            }

            private bool CheckWaitingTimeDone(ContestFinalElectionPanel panel)
            {
                return waitingTimeDone;
            }


            /// <summary>
            /// Not a pure check: whenever it reports true it also blocks input, so the next step
            /// starts with input blocked.
            /// </summary>
            private bool CheckContestFinishBtnEnabled(ContestFinalElectionPanel panel)
            {
                var ret = panel._contestFinishBtn.isActiveAndEnabled;
                if (ret)
                    TutorialManager.Instance.BlockInput();
                return ret;
            }
        }
    }
}
