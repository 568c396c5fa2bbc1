using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// A check box: a tap flips Value, the check mark shows it, and onValueChanged tells the panel.
public class UGUICheckbox : MonoBehaviour
{
	[Serializable]
	public class CheckEvent : UnityEvent<bool>
	{
	}

	[SerializeField]
	private GameObject _checkMark;
	[SerializeField]
	private Button _button;

	public CheckEvent onValueChanged = new CheckEvent();

	private bool _value;

	public bool Value
	{
		get
		{
			return this._value;
		}
		set
		{
			this._value = value;
			this._checkMark.SetActive(value);
			// Fires on every set, from code too and even when the value is unchanged, so a
			// listener that sets Value calls itself again.
			this.onValueChanged.Invoke(value);
		}
	}

	public bool Enabled
	{
		get
		{
			return this._button.interactable;
		}
		set
		{
			this._button.interactable = value;
		}
	}

	void Awake()
	{
		this._button.onClick.AddListener(OnClick);
	}

	public void OnClick()
	{
		// Taps are ignored while the button is not interactable.
		if (this.Enabled)
		{
			this.Value = !this._value;
		}
	}
}
