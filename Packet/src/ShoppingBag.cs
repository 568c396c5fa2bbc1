/*
 * SetState stores the state and activates only the child object that matches it, and Open is
 * SetState(Opened). OnClick reaches onClickHandler only while the bag is in Enable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// the reward bag shown after a stage or a photo: locked, ready to open, or opened
public class ShoppingBag : MonoBehaviour
{
	public enum State
	{
		Locked,
		Enable,
		Opened,
	}

	[SerializeField] GameObject _lockedObj;
	[SerializeField] GameObject _enableObj;
	[SerializeField] GameObject _openedObj;
	[SerializeField] Button _button;

	public Action onClickHandler;

	private State state = State.Locked;

	public void SetState(State state)
	{
		this.state = state;
		_lockedObj.SetActive(state == State.Locked);
		_enableObj.SetActive(state == State.Enable);
		_openedObj.SetActive(state == State.Opened);
	}

	public void SetClickable(bool clickable)
	{
		_button.interactable = clickable;
	}

	public void Open()
	{
		SetState(State.Opened);
	}

	public void OnClick()
	{
		// Clicks do nothing on a locked or opened bag, or after SetClickable(false).
		if (state != State.Enable || !_button.interactable)
			return;
		onClickHandler.CallIfNotNull();
	}
}
