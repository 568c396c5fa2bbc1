/*
 * Modal text-entry panel. The input is emptied on every appearance, and Cancel empties it before
 * closing. A caller reading searchText after close therefore gets an empty string on cancel and
 * the typed text on OK.
 */
using UnityEngine;

public class SearchItemPanel : ModalPanel
{
    [SerializeField]
    private UIInput _input;

    public string searchText
    {
        get
        {
            return this._input.value;
        }
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        this._input.value = string.Empty;
    }

    public void OnClickCancel()
    {
        this._input.value = string.Empty;
        UI.Disappear(this);
    }

    public void OnClickOK()
    {
        UI.Disappear(this);
    }
}
