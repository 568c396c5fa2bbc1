/*
 * Shows a modal list of best-dresser entries. Awake installs the row binder, and Init refills the
 * list with one row per given info and formats the title from the NPC index and stage number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BestDresserDialog : ModalPanel
{
    [SerializeField]
    private Text _labelTitle;
    [SerializeField]
    private ListItemSource items;
    protected override void Awake()
    {
        base.Awake();
        // The binder runs whenever a row is bound. It casts the data object directly to
        // BestDresserListItemContext.DataPrototype, so the list may only hold entries of that
        // type, which is all Init adds.
        items.Binder = (index, gameObject, dataObject) =>
        {
            var bestDressListItemContext = gameObject as BestDresserListItemContext;
            bestDressListItemContext.data = (BestDresserListItemContext.DataPrototype)dataObject;
        };
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    public void Init(int npcIdx, int stageNum, List<CBestDresserInfo> infos)
    {
        items.Clear();
        foreach (var item in infos)
        {
            items.Add(new BestDresserListItemContext.DataPrototype
            {
                bestDresserInfo = item
            });
        }
        _labelTitle.text = string.Format(ST.Get("bestDressTitleFormat"), npcIdx, stageNum);
    }
}
