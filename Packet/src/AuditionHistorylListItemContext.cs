/*
 * A row in an audition history list. Assigning Data writes the record's month and day through a
 * format string, plus its rank and score. The reward button is interactable only when the record
 * has rewards. A click passes the row's stored index, not the record, to onClickHandler.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AuditionHistorylListItemContext : ListItemContext
{
    public class Data
    {
        public int index;
        public CAuditionRecord record;

        public Data(int index, CAuditionRecord record)
        {
            this.index = index;
            this.record = record;
        }
    }

    [SerializeField] Text _labelDay;
    [SerializeField] Text _labelRank;
    [SerializeField] Text _labelScore;
    [SerializeField] Button _getRewardButton;
    private Data _data;

    public Data data
    {
        get { return _data; }
        set
        {
            _data = value;
            _labelDay.text = string.Format(ST.Get("monthDayFormat"), data.record.dt.Month, data.record.dt.Day);
            _labelRank.text = data.record.rank.ToString();
            _labelScore.text = data.record.score.ToString();
            // A null or empty reward list leaves the button non-interactable.
            _getRewardButton.interactable = !data.record.rewards.IsNullOrEmpty();
        }
    }

    public Action<int> onClickHandler;

    public void OnClick()
    {
        onClickHandler.CallIfNotNull(data.index);
    }
}
