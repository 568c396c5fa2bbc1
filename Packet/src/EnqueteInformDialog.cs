/*
 * Modal dialog whose setup hooks only call their base implementations.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnqueteInformDialog : ModalPanel
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
    }
}
