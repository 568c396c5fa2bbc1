/*
 * A Yieldable that finishes through SetDone, or once Time.frameCount reaches the frame that
 * SetDoneAfterFrame set.
 */
using UnityEngine;

public class WaitFrameYieldable : Yieldable
{
	private int doneFrame = int.MaxValue;

	public override bool isDone
	{
		get { return Time.frameCount >= doneFrame; }
	}

	public void SetDone()
	{
		doneFrame = int.MinValue;
	}

	public void SetDoneAfterFrame(int frame)
	{
		doneFrame = Time.frameCount + frame;
	}
}
