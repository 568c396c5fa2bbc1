/*
 * Modal panels do not cover the full screen, hide the status bar and use a dimmer. When they
 * appear, they play an opening sound and record the nearest active opaque full-screen panel as
 * ParentPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModalPanel : PanelContext
{
    [SerializeField]
    public bool _isCovering = false;

    protected string    effectSound = "NormalPopup";

    protected PanelContext ParentPanel { get; set; }

    public ModalPanel()
    {
        // Because _opaqueFullscreen is false, the base InitBackground returns at once, so a modal
        // never replaces the shared background.
        _opaqueFullscreen   = false;
        _useLoadingCover    = false;
        _showStatusBar      = false;
        _hasDimmer          = true;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        // Message boxes skip the popup sound here, although they still run the base appear hook.
        if (!(this is MessageBoxPanel))
        {
            SoundManager.PlayOneShot(this.effectSound);
        }
        ParentPanel = GetParentPanel();
    }

    PanelContext GetParentPanel()
    {
        var panelContexts = UI.GetAllPanelContexts();
        PanelContext parentPanel = null;
        // Scans from the last entry backwards, skipping this panel, and returns the first panel
        // that is active and opaque full-screen, or null if none qualifies.
        for (int i = panelContexts.Length - 1; i >= 0; --i)
        {
            var pc = panelContexts [i];
            if (pc == this)
            {
                continue;
            }
            if (!pc.IsActive() || !pc.OpaqueFullscreen)
            {
                continue;
            }
            parentPanel = pc;
            break;
        }
        return parentPanel;
    }
}
