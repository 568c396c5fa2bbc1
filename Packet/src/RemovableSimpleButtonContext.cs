/*
 * A simple button with a second button for removal. Awake points the base class's sprite, button
 * and normal colour at _mainButton instead of the default targets. OnClickRemove passes this
 * instance to OnClickRemoveHandler.
 */
using System;

using UnityEngine;

public class RemovableSimpleButtonContext : SimpleButtonContext
{

    [SerializeField]
    UIButton _mainButton;

    [SerializeField]
    UIButton _removeButton;

    /// <summary>
    /// Reads and sets the remove button's GameObject active state through NGUITools.
    /// </summary>
    public bool RemoveButtonEnable
    {
        get
        {
            return NGUITools.GetActive(_removeButton.gameObject);
        }
        set
        {
            NGUITools.SetActive(_removeButton.gameObject, value);
        }
    }

    public Action<SimpleButtonContext> OnClickRemoveHandler;

    protected override void Awake()
    {
        base.Awake();
        selfSprite = _mainButton.GetComponent<UISprite>();
        selfButton = _mainButton.GetComponent<UIButton>();
        NormalColor = selfButton.defaultColor;
        _overlay.enabled = false;
    }

    public void OnClickRemove()
    {
        OnClickRemoveHandler.CallIfNotNull(this);
    }
}
