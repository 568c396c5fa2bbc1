/*
 * Defines guide tutorials that start from the main menu once the tutorial or guide notification of
 * a given NotiType has been clicked, as NotiQueue.CheckTutorialNotiClick reports for the key from
 * Def.notiDefinition.tutorial. Most use the default flow. The rest point a finger at a target,
 * wait for a signal such as a panel reaching the top, and then clear the marker, mask and input
 * block. The friend roulette and collection guides read the notification's parameters to open the
 * right chat room or set and hook its reward button. The male-create guide hands over to a
 * follow-up phase on the character select panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class AttendEventTutorialNoti : TutorialBase
    {
        public class AttendEventTutorialNoti_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.AttendEvent]
                    .tutorialNoti);
            }
        }
    }

    public class AttendEventGuide : TutorialBase
    {
        public class AttendEventGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.AttendEvent]
                    .guideNoti);
            }
        }
    }


    public class LoginEventGuide : TutorialBase
    {
        public class LoginEventGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.LoginEvent]
                    .guideNoti);
            }
        }
    }


    public class ShoppingTutorialNoti : TutorialBase
    {
        public class ShoppingTutorialNoti_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.Shopping]
                    .tutorialNoti);
            }
        }
    }


    public class RoulettepackGetTutorialNoti : TutorialBase
    {
        public class RoulettepackGetTutorialNoti_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.RoulettepackGet]
                    .tutorialNoti);
            }
        }
    }


    public class RoulettepackGetGuide : TutorialBase
    {
        public class RoulettepackGetGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.RoulettepackGet]
                    .guideNoti);
            }
        }
    }

    public class MonthlyVipRewardGuide : TutorialBase
    {
        public class MonthlyVipRewardGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.MonthlyVipReward]
                    .guideNoti);
            }

            /// <summary>
            /// Skips the base scroll freezing; the EnableScrollbars call afterwards uses the array
            /// cached when EnableAssetPurchaseMarker went through EnableMarker, and the marker and
            /// mask raised there are cleared here.
            /// </summary>
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                yield return EnableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Targets the gem purchase area of the status bar, which lies outside the main menu
            /// panel; EnableMarker unblocks input so the area can be tapped.
            /// </summary>
            private IEnumerator EnableAssetPurchaseMarker(MainMenuPanel panel)
            {
                var area = UI.instance.statusBar._areaAssetPurchaseGem;
                yield return EnableMarker(panel, area);
            }

            /// <summary>
            /// Ends the wait once the asset purchase dialog is the top panel.
            /// </summary>
            private bool CheckAssetDialogAppear(MainMenuPanel panel)
            {
                return UI.GetTopPanelContext() is AssetPurchaseDialog;
            }
        }
    }

    public class PictorialHistoryRewardRemainGuide : TutorialBase
    {
        public class PictorialHistoryRewardRemainGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(
                    Def.notiDefinition.tutorial[NotiType.PictorialHistoryRewardRemain]
                        .guideNoti);
            }
        }
    }

    public class MessengerTutorialNoti : TutorialBase
    {
        public class MessengerTutorialNoti_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.Messenger]
                    .tutorialNoti);
            }

            /// <summary>
            /// Same wrap-up as the VIP guide: OpenMessenger raises the finger marker and freezes
            /// the scroll views, and both are undone here.
            /// </summary>
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                yield return EnableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
            }

            private IEnumerator OpenMessenger(MainMenuPanel panel)
            {
                var btnMessenger = UI.instance.statusBar._btnMessenger;
                yield return EnableMarker(panel, btnMessenger.GetComponent<RectTransform>());
            }

            /// <summary>
            /// True once the messenger panel is on top.
            /// </summary>
            private bool CheckMesssengerClicked(MainMenuPanel panel)
            {
                return UI.GetTopPanelContext() is MessengerPanel;
            }
        }
    }

    public class FriendRouletteRemainGuide : TutorialBase
    {
        public class FriendRouletteRemainGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            /// <summary>
            /// Holds the result of Clone() on the notification parameters, taken when the condition
            /// passes; entries 0 and 1 go to InitChatRoom.
            /// </summary>
            private List<string> param;
            private MessengerPanel messengerPanel;
            private Action<ListItemContext> backup;
            /// <summary>
            /// These flags are set by callbacks and polled by CheckMessengerLoadingDone and
            /// CheckRewardReceived.
            /// </summary>
            private bool isMessengerLoadDone = false;
            private ButtonOnClickHooker hooker;
            private bool rewardReceived = false;
            private MessengerTalkListItemContext mtic;
            /// <summary>
            /// Shadows the base cache because the scroll views frozen here belong to the messenger
            /// talk panel, not to the main menu.
            /// </summary>
            private ScrollRect[] scrollRects;

            /// <summary>
            /// Side effect: when the click is reported, the parameters for that key are stored so
            /// OpenMessengerRemainReward can open the right room. CheckCondition calls this only
            /// after the panel type and event already match.
            /// </summary>
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                var key = Def.notiDefinition.tutorial[NotiType.FriendRouletteRemain].guideNoti;
                var ret = NotiQueue.Instance.CheckTutorialNotiClick(key);
                if (ret)
                {
                    param = NotiQueue.Instance.GetTutorialNotiParam(key).Clone();
                }

                return ret;
            }

            /// <summary>
            /// The cleanup dereferences messengerPanel, so OpenMessengerRemainReward must have run;
            /// the hooker is reset only if MakeClickable created it.
            /// </summary>
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                messengerPanel._messengerTalk.onMessengerRewardFound = null;
                if (hooker != null)
                {
                    hooker.ResetButtonHandler();
                }
                yield return EnableScrollbars(panel);
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Opens the messenger panel and, inside its init callback, registers the reward-found
            /// callback before InitChatRoom so the first reward found is caught. The coroutine
            /// returns at once, and CheckMessengerLoadingDone waits for the callback.
            /// </summary>
            private IEnumerator OpenMessengerRemainReward(MainMenuPanel panel)
            {
                UI.Appear<MessengerPanel>(p =>
                {
                    messengerPanel = p;
                    p._messengerTalk.onMessengerRewardFound = ctx =>
                    {
                        mtic = ctx as MessengerTalkListItemContext;
                        isMessengerLoadDone = true;
                    };
                    p.InitChatRoom(param[0], param[1]);
                }, null, null, true);

                yield break;
            }

            /// <summary>
            /// Needs mtic from the reward-found callback. The hook passes a tap to the original
            /// listeners first and only then flags the reward as received, so the normal receive
            /// logic still runs.
            /// </summary>
            private IEnumerator MakeClickable(MainMenuPanel panel)
            {
                hooker = new ButtonOnClickHooker(mtic._rewardReceiveBtn, () =>
                {
                    hooker.GetPreviousHandler().Invoke();
                    rewardReceived = true;
                });

                var targetRectTransform = mtic._rewardReceiveBtn.GetComponent<RectTransform>();
                var bounds = UIUtil.GetBoundOf(new RectTransform[] {targetRectTransform});
                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.finger, bounds);

                // Calls the override below, which freezes the messenger talk panel's scroll views,
                // and then unblocks input for the tap.
                yield return DisableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
                yield break;
            }

            /// <summary>
            /// Searches under the messenger talk panel instead of the main menu panel passed in, so
            /// messengerPanel must already be set.
            /// </summary>
            protected override IEnumerator DisableScrollbars(MainMenuPanel panel)
            {
                scrollRects = messengerPanel._messengerTalk.GetComponentsInChildren<ScrollRect>();
                foreach (var sr in scrollRects)
                    sr.enabled = false;
                yield break;
            }

            protected override IEnumerator EnableScrollbars(MainMenuPanel panel)
            {
                foreach (var sr in scrollRects)
                    sr.enabled = true;
                yield break;
            }
            private bool CheckMessengerLoadingDone(MainMenuPanel panel)
            {
                return isMessengerLoadDone;
            }
            private bool CheckRewardReceived(MainMenuPanel panel)
            {
                return rewardReceived;
            }
        }
    }


    public class CollectionRewardRemainGuide : TutorialBase
    {
        public class CollectionRewardRemainGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            /// <summary>
            /// Read from the notification parameters at the start of _Do: entry 0 is the group id
            /// and entry 1 the set id.
            /// </summary>
            private string groupId, setId;

            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                //안 본게 있으면 일단 체크
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.CollectionRewardRemain]
                    .guideNoti);
            }


            /// <summary>
            /// The collection button is hooked without forwarding, so a tap opens the collection
            /// view for groupId, with an empty string as the second Init argument, in place of the
            /// button's original listeners.
            /// </summary>
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                var key = Def.notiDefinition.tutorial[NotiType.CollectionRewardRemain].guideNoti;
                groupId = NotiQueue.Instance.GetTutorialNotiParam(key)[0];
                setId = NotiQueue.Instance.GetTutorialNotiParam(key)[1];

                var hooker = new ButtonOnClickHooker(panel._collectionBtn, () =>
                {
                    UI.Appear<CollectionViewPanel>(p => { p.Init(groupId, string.Empty); }, null, null, true);
                });
                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                hooker.ResetButtonHandler();
                TutorialManager.Instance.UnblockInput();
            }
        }

        public class CollectionRewardRemainGuide_2 : GenericPhaseBase<CollectionViewPanel>
        {
            private string setId;
            private bool isClicked;

            private Button _btnGetReward;

            private ButtonOnClickHooker hooker;

            /// <summary>
            /// The cleanup resets a hooker that only the EnableMarker step creates, so that step
            /// must run during ExecutePhase.
            /// </summary>
            protected override IEnumerator _Do(CollectionViewPanel panel)
            {
                var key = Def.notiDefinition.tutorial[NotiType.CollectionRewardRemain].guideNoti;
                setId = NotiQueue.Instance.GetTutorialNotiParam(key)[1];

                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                hooker.ResetButtonHandler();
                yield return EnableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Overload of the base EnableMarker that takes only the panel. It finds the list item
            /// whose set id equals the notification's set id; Array.Find returns null when none
            /// matches, and the member access then throws. The hook sets isClicked before it
            /// forwards to the original listeners.
            /// </summary>
            private IEnumerator EnableMarker(CollectionViewPanel panel)
            {
                _btnGetReward = Array.Find(panel.GetComponentsInChildren<CollectionListItemContext>(), item => item.data.setId == setId)._btnGetReward;
                hooker = new ButtonOnClickHooker(_btnGetReward, () =>
                {
                    isClicked = true;
                    hooker.GetPreviousHandler().Invoke();
                });

                var targetRectTransform = _btnGetReward.GetComponent<RectTransform>();
                var bounds = UIUtil.GetBoundOf(new RectTransform[] {targetRectTransform});
                TutorialManager.Instance.EnableFocusMask(bounds, false);
                TutorialManager.Instance.EnableMarker(CTutorialST.MetaType.finger, bounds);

                // Freezes the collection view's scroll views so the marked item stays under the
                // mask bounds computed above.
                yield return DisableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
                yield break;
            }

            private bool CheckIsClicked(CollectionViewPanel panel)
            {
                return isClicked;
            }
        }
    }

    public class SingleTutorialNoti : TutorialBase
    {
        public class SingleTutorialNoti_1 : GenericPhaseBase<MainMenuPanel>
        {
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                return NotiQueue.Instance.CheckTutorialNotiClick(Def.notiDefinition.tutorial[NotiType.Single]
                    .tutorialNoti);
            }
        }

        public class SingleTutorialNoti_2 : GenericPhaseBase<SingleModePanel>
        {
            private bool isStageClicked;
            /// <summary>
            /// Captured at the start of _Do, before the wait, from the character's current single
            /// mode progress.
            /// </summary>
            private int curChapter;
            private int curNpcIdx;
            private int curStageNum;

            protected override IEnumerator _Do(SingleModePanel panel)
            {
                isStageClicked = false;
                curChapter = GameData.Character.GetCurrentSingleModeChapterIdx();
                GameData.Character.GetCurrentSingleModeNpcIdxAndStageNum(out curNpcIdx, out curStageNum);
                
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.3f);
                yield return TutorialManager.Instance.ExecutePhase(panel, this);
                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                yield return EnableScrollbars(panel);
                TutorialManager.Instance.UnblockInput();
            }

            private IEnumerator EnableStageMarker(SingleModePanel panel)
            {
                var chapter = Def.singleModeDefinition.chapters[curChapter];
                // The formula assumes five stages per NPC and zero-based children: NPC 2, stage 3
                // gives (2 - 1) * 5 + 3 - 1 = 7.
                var curStageOrder = (curNpcIdx - 1) * 5 + curStageNum - 1;
                var stageTr = panel._stageItems.transform.GetChild(curStageOrder);
                yield return EnableMarker(panel, stageTr.GetComponent<RectTransform>());
            }

            /// <summary>
            /// The stage counts as tapped when either the stage enter dialog or the stage outro
            /// panel is on top.
            /// </summary>
            private bool CheckStageClicked(SingleModePanel panel)
            {
                var ret = UI.GetTopPanelContext() is SingleModeStageEnterDialog ||
                          UI.GetTopPanelContext() is SingleModeStageOutroPanel;
                return ret;
            }
        }
    }

    public class MaleCreateGuide : TutorialBase
    {
        public class MaleCreateGuide_1 : GenericPhaseBase<MainMenuPanel>
        {
            /// <summary>
            /// Side effect: a true result also calls UnclickForceTutorialNoti for the same key, so
            /// the same call that reports the click also resets it.
            /// </summary>
            protected override bool CheckSpecificCondition(MainMenuPanel panel)
            {
                var ret =
                    NotiQueue.Instance.CheckTutorialNotiClick(
                        Def.notiDefinition.tutorial[NotiType.MaleCreate].guideNoti);
                if (ret)
                {
                    NotiQueue.Instance.UnclickForceTutorialNoti(Def.notiDefinition.tutorial[NotiType.MaleCreate]
                        .guideNoti);
                }

                return ret;
            }

            /// <summary>
            /// After the steps, the character select panel found in the stack is put into tutorial
            /// mode, which MaleCreateGuide_Post_1 requires; if GetPanelInStack finds no such panel,
            /// the assignment throws.
            /// </summary>
            protected override IEnumerator _Do(MainMenuPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return new WaitForSeconds(0.5f);
                yield return TutorialManager.Instance.ExecutePhase(panel, this);
                var characterSelectPanel = UI.GetPanelInStack<CharacterSelectPanel>() as CharacterSelectPanel;
                characterSelectPanel.isTutorialMode = true;

                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Reads the status bar button again every frame until it is active in the hierarchy;
            /// the do-while runs its body at least once, so at least one frame passes.
            /// </summary>
            private IEnumerator OpenCharacterSelectPanel(MainMenuPanel panel)
            {
                Button btnCharacterSelect = null;
                do
                {
                    btnCharacterSelect = UI.instance.statusBar._btnChangeCharacter;
                    yield return 0;
                } while (!btnCharacterSelect.gameObject.activeInHierarchy); //ChangeButton 활성화 대기

                yield return EnableMarker(panel, btnCharacterSelect.GetComponent<RectTransform>());
            }

            /// <summary>
            /// True when the character select panel is on top.
            /// </summary>
            private bool CheckCharacterSelectClicked(MainMenuPanel panel)
            {
                return UI.GetTopPanelContext() is CharacterSelectPanel;
            }
        }
    }

    public class MaleCreateGuide_Post : TutorialBase
    {
        public class MaleCreateGuide_Post_1 : GenericPhaseBase<CharacterSelectPanel>
        {
            /// <summary>
            /// Accepts only the panel that MaleCreateGuide_1 put into tutorial mode, and only while
            /// that panel is active.
            /// </summary>
            protected override bool CheckSpecificCondition(CharacterSelectPanel panel)
            {
                return panel.isTutorialMode && panel.isActiveAndEnabled;
            }

            protected override IEnumerator _Do(CharacterSelectPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.DisableMarker();
                TutorialManager.Instance.DisableFocusMask();
                TutorialManager.Instance.UnblockInput();

                // Tutorial mode is turned off after the steps so the condition above cannot accept
                // the same panel again.
                panel.isTutorialMode = false;
            }

            private IEnumerator MailCreateBtnClick(CharacterSelectPanel panel)
            {
                // The button is located by a fixed hierarchy path under the panel.
                var btn = panel.transform.Find("SelectObj/2ndCharacter/SelectButton").GetComponent<RectTransform>();
                yield return EnableMarker(panel, btn);
            }

            /// <summary>
            /// True when the character create panel is on top.
            /// </summary>
            private bool CheckMaleCreateBtnClicked(CharacterSelectPanel panel)
            {
                return UI.GetTopPanelContext() is CharacterCreatePanel;
            }
        }
    }
}
