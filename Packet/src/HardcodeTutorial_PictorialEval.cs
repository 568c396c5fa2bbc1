/*
 * Runs the pictorial appraisal tutorial. On the pictorial main panel, the appraisal button is
 * hooked so that a tap still checks energy and fetches the candidate list, but the list's entries
 * are replaced with eight tutorial entries before the appraisal panel opens in tutorial mode. The
 * second phase waits for that panel's UI to fade in fully, raises the curtain and then runs its
 * steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class PictorialEval : TutorialBase
    {
        public class PictorialEval_1 : GenericPhaseBase<PictorialMainPanel>
        {
            /// <summary>
            /// Accepted only when no modal panel with a canvas depth above 1 is open.
            /// </summary>
            protected override bool CheckSpecificCondition(PictorialMainPanel panel)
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

            protected override IEnumerator _Do(PictorialMainPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                // Polls each frame until the loading image is hidden, then blocks input again
                // before hooking the button.
                while (panel._loadingImage.activeInHierarchy)
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                var appraisalButton = panel.transform.Find("appraisal Button").GetComponent<Button>();
                var onClickAppraisalHook = new ButtonOnClickHooker(appraisalButton, OnClickAppraisalHook);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                onClickAppraisalHook.ResetButtonHandler();
                TutorialManager.Instance.UnblockInput();
            }

            private void OnClickAppraisalHook()
            {
                // Stops without sending a request when there is not enough energy for an
                // appraisal; the input block is left as it was.
                if (!GameData.EnsureAssetEnough(RewardType.energy, Def.generalDefinition.energy.energyCostPictorialAppraisal))
                    return;

                // UI input stays blocked until the appraisal panel has appeared or the request
                // fails.
                UI.BlockInput();
                new Packet.PictorialAppraisalCandidateListGet().
                    Send((r) =>
                    {
                        // Keeps the response object but drops its URL entries and refills indices
                        // 0 to 7 from Def.tutorialDefinition.pictorialAppraisal, which therefore
                        // needs at least eight entries. Each entry gets an account id made from a
                        // fixed prefix plus the index, the player's gender, and an image path
                        // under assetBundle/.
                        r.pictorialUrlInfos.Clear();
                        for (int i = 0; i < 8; i++)
                        {
                            var fakeUrlInfo = Def.tutorialDefinition.pictorialAppraisal[i];
                            var fakeAccountId = "pictorialAppraisalTutorialDummy_" + i;

                            r.pictorialUrlInfos.Add(new PictorialUrlInfo(fakeAccountId, fakeUrlInfo.accountName,
                                GameData.Character.gender,
                                i, "assetBundle/" + fakeUrlInfo.imageName));
                        }

                        UI.Appear<PictorialAppraisalPanel>(
                            p =>
                            {
                                p.Init(r, true);
                            },
                            null,
                            p =>
                            {
                                UI.UnblockInput();
                            },
                            false);
                    },
                    (code, error) =>
                    {
                        UI.UnblockInput();
                        return false;
                    });
            }
        }

        public class PictorialEval_2 : GenericPhaseBase<PictorialAppraisalPanel>
        {
            protected override IEnumerator _Do(PictorialAppraisalPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                // Waits until the UI group's alpha reaches 1.
                while (panel._areaUI.alpha < 1)
                    yield return 0;

                yield return BlackOut(panel);

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Hides the inherited public BlackOut, so the call in _Do raises the curtain with 1f
            /// instead of calling TutorialManager.BlackOut.
            /// </summary>
            private IEnumerator BlackOut(PictorialAppraisalPanel panel)
            {
                TutorialManager.Instance.EnableCurtain(1f);
                yield break;
            }
        }
    }
}
