/*
 * A best-dresser row showing level, name and a nested list of that dresser's costumes. Each
 * costume id becomes a ShopListItemContext.DataPrototype bound to a DressRoomStockListItemContext
 * child. Clicking a child opens the item acquisition path dialog for that costume. DataPrototype
 * is a struct, so the cell holds its own copy of it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BestDresserListItemContext : ListItemContext
{
    public struct DataPrototype
    {
        public CBestDresserInfo bestDresserInfo;
    }

    [SerializeField]
    private Text _labelLev;

    [SerializeField]
    private Text _labelName;

    [SerializeField]
    private ListItemSource items;

    protected override void Awake()
    {
        base.Awake();

        items.Binder = (int index, ListItemContext gameObject, object dataObject) =>
        {
            DressRoomStockListItemContext context = gameObject as DressRoomStockListItemContext;
            // The ShopListItemContext.DataPrototype values added below are cast to
            // StockListItemUIAdapter here.
            context.data = (StockListItemUIAdapter)dataObject;
            context.index = index;
            context.OnClickHandler = OnClickCostume;
        };
    }

    private DataPrototype _data;
    public DataPrototype data
    {
        get { return _data; }
        set
        {
            _data = value;

            _labelLev.text = string.Format("Lv.{0}", data.bestDresserInfo.lev);
            _labelName.text = data.bestDresserInfo.name;

            items.Clear();

            // Entries are added in costume order, so a child's index also indexes
            // bestDresserInfo.costumes in OnClickCostume.
            foreach (string costumeId in data.bestDresserInfo.costumes)
            {
                items.Add(
                    new ShopListItemContext.DataPrototype()
                    {
                        stockId = costumeId,
                        stockInfo = Def.stockDefinition.GetStockInfo(costumeId),
                        isSelect = false,
                        isDesign = false,
                    });
            }
        }
    }

    private void OnClickCostume(int index)
    {
        UI.Appear<ItemAcquisitionPathDialog>(p =>
        {
            p.Init(data.bestDresserInfo.costumes[index], GA.PathIntoShop.WorldTour, 0);
        });
    }
}
