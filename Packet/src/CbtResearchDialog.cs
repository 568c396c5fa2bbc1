/*
 * Runs a fixed sequence of research questions. Each question's answers become rows, and clicking a
 * row only marks it as selected. Next stores the selected index in aList and advances. Complete
 * stores the final answer, sends aList, then requests the event reward, applies it, animates it
 * and closes. aList holds one answer index per question, in question order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CbtResearchDialog : ModalPanel
{
    [SerializeField]
    private Text _question;
    [SerializeField]
    private ListItemSource _items;
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private Button _completeButton;

    private int curQIndex;
    private List<int> aList;

    protected override void Awake()
    {
        base.Awake();
        _items.Binder = (indexer, go, dataObject) =>
        {
            var comp = go as ResearchAnswerListItemContext;
            comp.data = (ResearchAnswerListItemContext.DataPrototype)dataObject;
            comp.index = indexer;
            comp.onSelectHandler = OnClickAnswer;
        };
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        // The index and the answer list reset on each appearance, so reopening starts the research
        // over.
        curQIndex = 0;
        aList = new List<int>();
        UpdateQuestion();
    }

    private void UpdateQuestion()
    {
        _items.Clear();
        var qProto = Def.researchDefinition.cbtResearch[curQIndex] as ResearchQuestionPrototype;
        _question.text = qProto.q;

        for (int i = 0; i < qProto.a.Count; ++i)
        {
            _items.Add(new ResearchAnswerListItemContext.DataPrototype(qProto.a[i], false));
        }

        // Next shows while questions remain, and Complete shows on the last one. With 3 questions,
        // index 2 shows only Complete.
        _nextButton.gameObject.SetActive(Def.researchDefinition.cbtResearch.Count > curQIndex + 1);
        _completeButton.gameObject.SetActive(Def.researchDefinition.cbtResearch.Count <= curQIndex + 1);
    }

    private void OnClickAnswer(int index)
    {
        for (int i = 0; i < _items.Count; ++i)
        {
            var item = (ResearchAnswerListItemContext.DataPrototype)_items[i];
            // At most one row ends up selected. Each row is written back through the indexer so
            // the list keeps the new flag.
            item.isSelected = i == index;
            _items[i] = item;
        }
    }

    private bool AddAnswer()
    {
        bool ret = false;

        // This records the first selected row's index. It returns false with aList unchanged when
        // nothing is selected.
        for (int i = 0; i < _items.Count; ++i)
        {
            var item = (ResearchAnswerListItemContext.DataPrototype)_items[i];
            if (item.isSelected)
            {
                aList.Add(i);
                ret = true;
                break;
            }
        }

        return ret;
    }

    public void OnClickNext()
    {
        if (AddAnswer())
        {
            ++curQIndex;
            UpdateQuestion();
        }
        else
        {
            UI.ShowMessageBoxST("DoNotInputResearchAnswer");
        }
    }

    public void OnClickComplete()
    {
        if (AddAnswer())
        {
            new Packet.ResearchAnswerSend("cbtResearch", aList).Send(r =>
            {
                // The reward request is sent only from the answer-send callback, so it follows a
                // completed send.
                new Packet.EventRewardGet(QuizEventType.research, "cbtResearch").Send(rr =>
                {
                    CReward.ApplyRewards(rr.rewards, RewardFromType.Event);
                    foreach (var reward in rr.rewards)
                    {
                        UI.instance.effectCanvas.StartAnimation(reward, _completeButton.gameObject);
                    }

                    UI.Disappear(this);
                });
            });
        }
        else
        {
            UI.ShowMessageBoxST("DoNotInputResearchAnswer");
        }
    }
}
