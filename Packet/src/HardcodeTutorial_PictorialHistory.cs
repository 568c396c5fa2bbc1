/*
 * Runs the appraisal history tutorial on the pictorial main panel and the history panel. The first
 * phase waits until the player's representative pictorial has a texture and stores that texture in
 * a static field shared by the nested phases. The second installs a list handler that adds one
 * fake appraisal entry for the player and hooks its show button to open a ranking built from that
 * texture and tutorial images. The last phase runs with a handler that adds nothing, then destroys
 * the stored texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class PictorialHistory : TutorialBase
    {
        /// <summary>
        /// Shared by the nested phases: set by PictorialHistory_1, read by PictorialHistory_2's
        /// rank hook, and destroyed and cleared by PictorialHistory_4.
        /// </summary>
        private static Texture2D myPictorialTexture;

        public class PictorialHistory_1 : GenericPhaseBase<PictorialMainPanel>
        {
            protected override IEnumerator _Do(PictorialMainPanel panel)
            {
                TutorialManager.Instance.BlockInput();

                while (panel._loadingImage.activeInHierarchy)
                    yield return 0;

                TutorialManager.Instance.BlockInput();

                myPictorialTexture = null;
                // Retries every frame until the grid child named by GameData.RepresentPictorialIdx
                // exists and its RawImage's main texture is a Texture2D; the as cast gives null
                // for any other texture type, so the loop keeps waiting in that case.
                while (myPictorialTexture == null)
                {
                    var findRepPictorialObj = panel.transform.Find("Area-Pictorial/Scroll View/grid/" +
                                                                   GameData.RepresentPictorialIdx + "/set/pictorial");

                    if (findRepPictorialObj != null)
                    {
                        var pictorial = findRepPictorialObj.GetComponent<RawImage>();
                        myPictorialTexture = pictorial.mainTexture as Texture2D;
                    }

                    yield return 0;
                }

                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                TutorialManager.Instance.UnblockInput();
            }

            private IEnumerator HistoryAlarm(PictorialMainPanel panel)
            {
                yield break;
            }
        }

        public class PictorialHistory_2 : GenericPhaseBase<PictorialAppraisalHistoryPanel>
        {
            private ButtonOnClickHooker hooker;

            protected override IEnumerator _Do(PictorialAppraisalHistoryPanel panel)
            {
                // UI input is blocked for the two frames after the handler is set, and then
                // TutorialManager's own block takes over for the steps.
                UI.BlockInput();

                panel.TutorialListHandler = FillTutorialHistoryListHook;
                yield return 0;
                yield return 0;

                UI.UnblockInput();

                TutorialManager.Instance.BlockInput();
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel.TutorialListHandler = null;
                TutorialManager.Instance.UnblockInput();
            }

            /// <summary>
            /// Builds an appraisal whose only participant is the player, who is also listed as
            /// having received the reward, and adds it to the list. The show button is hooked one
            /// frame later, once the item's context exists.
            /// </summary>
            private void FillTutorialHistoryListHook(ListItemSource items)
            {
                var appraisal = new CPictorialAppraisal();
                appraisal.participants = new List<CPictorialAppraisal.AppraisedPictorialInfo>();
                appraisal.participants.Add(new CPictorialAppraisal.AppraisedPictorialInfo(GameData.Account.id,
                    GameData.Character.gender, 0,
                    string.Empty, null));

                appraisal.rewardGetIds = new HashSet<string>();
                appraisal.rewardGetIds.Add(GameData.Account.id);

                var listItem = new PictorialAppraisalListItemContext.Data(appraisal, "Elly");
                items.Add(listItem);

                TutorialManager.Instance.StartCoroutine(Util.WaitForOneFrame(() =>
                {
                    var findShowBtnObj = listItem.listItemContext.transform.Find("show button");
                    var uiElem = findShowBtnObj.GetComponent<Button>();
                    hooker = new ButtonOnClickHooker(uiElem, OnClickShowHistoryRankHook);
                }));
            }

            /// <summary>
            /// Unhooks first, so later taps go to the original listeners. The ranking puts the
            /// player with the stored texture first, then tutorial entries for ranks 1 to 7 keyed
            /// by the rank as a string. Missing ranks are skipped, so the list holds between one
            /// and eight entries.
            /// </summary>
            private void OnClickShowHistoryRankHook()
            {
                hooker.ResetButtonHandler();

                var pictorials = new List<Pictorial>();
                pictorials.Add(new Pictorial(GameData.Account.id, GameData.Account.name, GameData.Character.gender,
                    0, string.Empty, myPictorialTexture));

                for (int i = 1; i <= 7; i++)
                {
                    CTutorialDefinition.PictorialInfoPrototype info;
                    if (Def.tutorialDefinition.pictorialAppraisalRank.TryGetValue(i.ToString(), out info))
                    {
                        var fakeImage = ABManager.LoadAsset(info.imageName, typeof(Texture2D)) as Texture2D;
                        pictorials.Add(new Pictorial(info.accountName, ST.Get(info.accountName), GameData.Character.gender, 0,
                            string.Empty, fakeImage));
                    }
                }

                UI.Appear<PictorialAppraisalRankPanel>(p =>
                    {
                        p.Init(pictorials, ST.Get("tutorialPictorialHistoryRankingTitle"), true);
                    },
                    null,
                    null,
                    true);
            }
        }

        public class PictorialHistory_4 : GenericPhaseBase<PictorialAppraisalHistoryPanel>
        {
            protected override IEnumerator _Do(PictorialAppraisalHistoryPanel panel)
            {
                TutorialManager.Instance.BlockInput();
                // Installs a handler that adds nothing to the list for the duration of the steps.
                panel.TutorialListHandler = FillTutorialHistoryListHook;
                yield return TutorialManager.Instance.ExecutePhase(panel, this);

                panel.TutorialListHandler = null;
                // Releases the texture kept since PictorialHistory_1 and clears the static, so a
                // later run starts from null.
                if (myPictorialTexture != null)
                {
                    UnityEngine.Object.Destroy(myPictorialTexture);
                    myPictorialTexture = null;
                }

                TutorialManager.Instance.UnblockInput();
            }

            private void FillTutorialHistoryListHook(ListItemSource items)
            {
            }
        }
    }
}
