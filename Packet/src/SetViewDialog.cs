/*
 * Modal that lists the costumes of one set. The Binder hands each row its data and its index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SetViewDialog : ModalPanel
{
    [SerializeField]
    private Text _labelText;
    [SerializeField]
    private ListItemSource items;
    [SerializeField]
    private Text _labelNoti;

    protected override void Awake()
    {
        base.Awake();
        this.items.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
        {
            DressRoomStockListItemContext dressRoomStockListItemContext = gameObject as DressRoomStockListItemContext;
            dressRoomStockListItemContext.data = (StockListItemUIAdapter)dataObject;
            dressRoomStockListItemContext.index = index;
        };
    }

    /// <summary>
    /// Clears the list and adds one unselected, non-design entry per costume id, with its stock
    /// info. It then sets the title from the set name and a fixed notice. Duplicate ids give
    /// duplicate rows; an empty list leaves no rows but still sets both labels.
    /// </summary>
    public void Init(string setId, List<string> setCostumeIds)
    {
        items.Clear();
        foreach (string current in setCostumeIds)
        {
            this.items.Add(new ShopListItemContext.DataPrototype
            {
                stockId = current,
                stockInfo = Def.stockDefinition.GetStockInfo(current),
                isSelect = false,
                isDesign = false
            });
        }
        _labelText.text = string.Format(ST.Get("viewSetListFormatOneLine"), ST.GetCostumeSetName(setId));
        _labelNoti.text = ST.Get("notiNotGetHavingCostume");
    }
}
