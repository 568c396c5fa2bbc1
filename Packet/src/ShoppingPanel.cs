/*
 * Shop hub panel. Init records how the player reached it, and the normal, beauty and design shops
 * it opens receive that path. The lucky box and special box panels open without it.
 */
using UnityEngine;

public class ShoppingPanel : PanelContext
{
    /// <summary>
    /// Remains None unless Init is called before a shop button is pressed.
    /// </summary>
    private GA.PathIntoShop curPathIntoShop = GA.PathIntoShop.None;

    public void Init(GA.PathIntoShop pathIntoShop)
    {
        this.curPathIntoShop = pathIntoShop;
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    public void OnClickNormalShop()
    {
        UI.Appear<DesignShopPanel>(delegate (DesignShopPanel p)
        {
            p.Init(ShopType.nmShop, this.curPathIntoShop, null, null, 0);
        }, null, null, true);
    }

    public void OnClickBeautyShop()
    {
        UI.Appear<DesignShopPanel>(delegate (DesignShopPanel p)
        {
            p.Init(ShopType.btShop, this.curPathIntoShop, null, null, 0);
        }, null, null, true);
    }

    public void OnClickDesignShop()
    {
        UI.Appear<CostumeMakePanel>(delegate (CostumeMakePanel p)
        {
            p.Init(null, this.curPathIntoShop);
        }, null, null, true);
    }

    public void OnClickLuckyBox()
    {
        UI.Appear<LuckyBoxShopPanel>(null, null, null, true);
    }

    public void OnClickSpecialBox()
    {
        UI.Appear<SpecialBoxPanel>(null, null, null, true);
    }
}
