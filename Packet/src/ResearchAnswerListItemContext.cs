/*
 * A row in a survey answer list. Assigning data shows the answer text and the check mark. Clicking
 * reports the row's index through onSelectHandler.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class ResearchAnswerListItemContext : ListItemContext
{
    [SerializeField]
    GameObject _check;

    [SerializeField]
    Text _labelAnswer;

    /// <summary>
    /// This is a class, not a struct. Changing isSelected on a shared instance does not refresh the
    /// check until data is assigned again.
    /// </summary>
    public class DataPrototype
    {
        public string answer;
        public bool isSelected;

        public DataPrototype(string answer, bool isSelected)
        {
            this.answer = answer;
            this.isSelected = isSelected;
        }
    }

    DataPrototype _data;
    public DataPrototype data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            _check.SetActive(data.isSelected);
            _labelAnswer.text = data.answer;
        }
    }

    public int index;

    public Action<int> onSelectHandler;
    public void OnClick()
    {
        // Clicks on an already selected answer are ignored, so the handler fires only on a change
        // of choice.
        if (!data.isSelected)
        {
            onSelectHandler.CallIfNotNull(index);
        }
    }
}
