using System;
using UnityEngine;

// The left/right answer control of the contest and quiz panels; the prefab's left and right buttons call OnClickLeft/OnClickRight.
public class ContestTasteCatchChoiceAnswerObj : MonoBehaviour
{
	[SerializeField] private GameObject _leftSelected;
	[SerializeField] private GameObject _rightSelected;

	public Action<bool> OnChoiceHandler;

	private bool dragAvailable;
	private float availableTime;

	// shows the control with nothing chosen; answers are taken after delay seconds (the clock dial is prefab animation)
	public void Reset(float delay, bool resetClockTime = false)
	{
		gameObject.SetActive(true);
		_leftSelected.SetActive(false);
		_rightSelected.SetActive(false);
		dragAvailable = true;
		// Time.time is scaled game time. Reset(2) at time 10 ignores clicks until 12.
		availableTime = Time.time + delay;
	}

	public void Hide()
	{
		dragAvailable = false;
		gameObject.SetActive(false);
	}

	public void SetDragAvailable(bool value)
	{
		dragAvailable = value;
	}

	public void OnClickLeft()
	{
		Choose(true);
	}

	public void OnClickRight()
	{
		Choose(false);
	}

	private void Choose(bool isLeft)
	{
		// Clicks are ignored while disabled or before the delay passes. Repeated valid clicks call
		// the handler each time.
		if (!dragAvailable || Time.time < availableTime)
		{
			return;
		}
		_leftSelected.SetActive(isLeft);
		_rightSelected.SetActive(!isLeft);
		// The handler gets true for left.
		OnChoiceHandler.CallIfNotNull(isLeft);
	}
}
