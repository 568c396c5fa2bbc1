/*
 * A costume list row that also shows a check on items the player already owns. Clicking it opens
 * the acquisition-path dialog for the stock id, replacing the base click behaviour.
 */
using UnityEngine;

public class RecommendListItemContext : CostumeListItemContext
{
    [SerializeField]
    GameObject _haveCheck;

    public bool alreadyHave
    {
        get
        {
            return GameData.Items.HaveItemByItemId(stockId);
        }
    }

    protected override void SetUI()
    {

        base.SetUI();
        if (_haveCheck != null)
        {
            _haveCheck.SetActive(alreadyHave);
        }
    }

    public override  void OnClick()
    {
        UI.Appear<ItemAcquisitionPathDialog>((d) =>
           {
               d.Init(stockId, GA.PathIntoShop.WorldTour);
           }, null
       );
    }
}
