/*
 * Runs the messenger tutorial in two phases on the messenger panel. The first opens tab 0 with a
 * chat-room init handler that always passes true to the talk panel's Init. The second runs while
 * the talk panel is in master mode. It swaps in a tutorial talk processor and hooks the roulette
 * send and roll buttons, so sending offers one fixed roulette and rolling requests a reward. Its
 * signals count the talk grid's children to see each scripted message arrive. Every swap is undone
 * after ExecutePhase returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Messenger : TutorialBase
    {
        public class Messenger_1 : GenericPhaseBase<MessengerPanel>
        {
            /// <summary>
            /// Accepted only while the messenger tab object is active in the hierarchy.
            /// </summary>
            protected override bool CheckSpecificCondition(MessengerPanel panel)
            {
                return panel._messengerTab.gameObject.activeInHierarchy;
            }

            protected override IEnumerator _Do(MessengerPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                var handlerBackup = panel._initChatRoomHandler;
                // The replacement keeps the friend, room id and finish callback it receives, but
                // always calls Init with true as the third argument.
                panel._initChatRoomHandler = (CFriend f, string mrid, Action finishInitHandler) =>
                {
                    panel._messengerTalk.Init(f, mrid, true, finishInitHandler);
                };

                panel._messengerTab.OnClickTab(0);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel._initChatRoomHandler = handlerBackup;

                TutorialManager.Instance.UnblockInput();
            }
        }

        public class Messenger_2 : GenericPhaseBase<MessengerPanel>
        {
            private bool sended;

            /// <summary>
            /// Cached at the start of _Do so the button hooks, which get no panel argument, can
            /// reach the talk panel and its roulette dialog.
            /// </summary>
            private MessengerTalkPanel _talkPanel;
            private RouletteContext _rouletteContext;


            protected override bool CheckSpecificCondition(MessengerPanel panel)
            {
                return panel._messengerTalk.isMessengerMasterMode;
            }

            protected override IEnumerator _Do(MessengerPanel panel)
            {
                _talkPanel = panel._messengerTalk;
                _rouletteContext = _talkPanel._dialogRoulettePanel;

                TutorialManager.Instance.BlockInput();

                _talkPanel.messengerTalkProcessor = new TutorialMessengerTalkProcessor(_talkPanel);

                // Both hookers replace the buttons' listeners outright; neither forwards to the
                // previous handler.
                var onClickSendRouletteHook = new ButtonOnClickHooker(_talkPanel._openRouletteSendDialogBtn,
                    OnClickSendRouletteHook);
                var onClickRollHook = new ButtonOnClickHooker(_talkPanel._dialogRoulettePanel._rollBtn,
                    OnClickRollHook);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                onClickSendRouletteHook.ResetButtonHandler();
                onClickRollHook.ResetButtonHandler();
                // Restores the panel's normal processor field rather than a saved copy of the
                // processor that was there before.
                _talkPanel.messengerTalkProcessor = _talkPanel.normalMessengerTalkProcessor;

                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Sets dialog state 1, shows the roulette case and replaces the friend roulette list
            /// with a single sendable entry whose send callback is OnClickSelectCompleteHook.
            /// </summary>
            private void OnClickSendRouletteHook()
            {
                _talkPanel.dialogState = 1;
                _talkPanel._dialogMyRouletteCase.SetActive(true);
                _talkPanel._friendRoultteList.Clear();
                _talkPanel._friendRoultteList.Add(new FriendRouletteSelectListItemContext.DataPrototype
                {
                    roulette = new KeyValuePair<string, int>("gem_bronze", 1),
                    onClickSendBtnCallback = OnClickSelectCompleteHook,
                    canSend = true
                });
            }

            /// <summary>
            /// Refreshes the UI and presents the chosen roulette; CheckSendedRoulette then waits
            /// for the dialog state to return to 0.
            /// </summary>
            private void OnClickSelectCompleteHook(string rouletteId)
            {
                _talkPanel.UpdateUI(false);
                _talkPanel.FriendRoulettePresent(rouletteId);
            }

            /// <summary>
            /// Disables the roll button first so a second tap cannot send another request, then
            /// requests the roulette reward for the context's messenger reward id and passes the
            /// reply to the context's roll handler.
            /// </summary>
            private void OnClickRollHook()
            {
                _rouletteContext._rollBtn.interactable = false;

                new Packet.RouletteRewardGet(_rouletteContext.messengerRewardId, null, true).Send(_rouletteContext
                    .OnReceiveRouletteRoll);
            }

            private IEnumerator SendThxMsgForTutorial(MessengerPanel panel)
            {
                _talkPanel.SendAdminThxMsgForTutorial();
                yield break;
            }

            private IEnumerator SendTutorialRoulette(MessengerPanel panel)
            {
                _talkPanel.SendTutorialRoulette();
                yield break;
            }

            /// <summary>
            /// Waits two frames before the next step.
            /// </summary>
            private IEnumerator WaitForSomeFrames(MessengerPanel panel)
            {
                yield return null;
                yield return null;
                yield break;
            }

            /// <summary>
            /// True once dialogState is back to 0, after OnClickSendRouletteHook set it to 1.
            /// </summary>
            private bool CheckSendedRoulette(MessengerPanel panel)
            {
                return _talkPanel.dialogState == 0;
            }

            /// <summary>
            /// The grid gains one child per message. This check and the two like it expect exact
            /// counts of 2, 3 and 4 children, and they also need the newest item, at index count
            /// minus one, to have finished positioning. An extra message makes the count comparison
            /// fail.
            /// </summary>
            private bool CheckAdminThxMsgAppended(MessengerPanel panel)
            {
                return _talkPanel._gridEx.transform.childCount == 2 &&
                       _talkPanel._gridEx.GetChild(1).GetComponent<MessengerTalkListItemContext>()
                           .IsPositioningCompleted();
            }

            private bool CheckAdminRouletteMsgAppended(MessengerPanel panel)
            {
                return _talkPanel._gridEx.transform.childCount == 3 &&
                       _talkPanel._gridEx.GetChild(2).GetComponent<MessengerTalkListItemContext>()
                           .IsPositioningCompleted();
            }

            private bool CheckRouletteDialogOpened(MessengerPanel panel)
            {
                return _talkPanel._dialogRoulettePanel.isActiveAndEnabled;
            }

            private bool CheckMyThxMsgAppended(MessengerPanel panel)
            {
                return _talkPanel._gridEx.transform.childCount == 4 &&
                       _talkPanel._gridEx.GetChild(3).GetComponent<MessengerTalkListItemContext>()
                           .IsPositioningCompleted();
            }

            /// <summary>
            /// Talk processor used during Messenger_2. Opening a reward message shows the roulette
            /// dialog with the rewards of Def.tutorialDefinition.roulettes[0].
            /// </summary>
            public class TutorialMessengerTalkProcessor : IMessengerTalkProcessor
            {
                private MessengerTalkPanel panel;

                public TutorialMessengerTalkProcessor(MessengerTalkPanel panel)
                {
                    this.panel = panel;
                }

                void IMessengerTalkProcessor.OnReceiveReward(MessengerTalkListItemContext talkContext)
                {
                    // Without reward info there is nothing to open, so a message box is shown and
                    // the method stops.
                    if (talkContext.talkElem.rewardInfo == null)
                    {
                        UI.ShowMessageBoxST("InvalidMessengerReward");
                        return;
                    }

                    var rouletteId = talkContext.talkElem.rewardInfo.reward.GetRouletteId();
                    var rewards = Def.tutorialDefinition.roulettes[0].rewards;

                    panel.dialogState = 2;
                    panel._dialogRoulettePanel.gameObject.SetActive(true);

                    // On a result, the callback removes the FriendRouletteRemain notification
                    // keyed by the speaker and the reward id, records the reward on the panel and
                    // sends the thank-you message.
                    panel._dialogRoulettePanel.Init(panel, talkContext.talkElem.rewardInfo.id, rouletteId, rewards,
                        reward =>
                        {
                            NotiQueue.Instance.RemoveNoti(NotiType.FriendRouletteRemain,
                                new List<string> {talkContext.talkElem.speaker, talkContext.talkElem.rewardInfo.id});

                            panel.OnReceiveMessengerReward(talkContext, reward, false);
                            panel.SendThxMsg(reward);
                        }, false, ST.Get("elly"));
                }
            }
        }
    }
}
