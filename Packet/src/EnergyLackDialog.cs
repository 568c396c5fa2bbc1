/*
 * Modal shown when energy runs short: its purchase context gets a callback that closes the dialog
 * once energy is bought.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyLackDialog : ModalPanel 
{
    #region SerializeField
    [SerializeField] private EnergyPurchaseContext _energyPurchaseContext;
    #endregion

    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        _energyPurchaseContext.Init(OnEnergyPurchaseDone);
    }


    private void OnEnergyPurchaseDone()
    {
        UI.Disappear(this);
    }
}
