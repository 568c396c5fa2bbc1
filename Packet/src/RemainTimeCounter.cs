using System;
using UnityEngine;
using UnityEngine.UI;

// Counts down to a time: each second (or each frame) it hands the time left and its Text to the update callback,
// and once the time is reached it stops and calls the end callback.
public class RemainTimeCounter : MonoBehaviour
{
	[SerializeField]
	private Text _text;

	private DateTime endDtm;
	private Text remainTimeText;
	private Action<TimeSpan, Text> updateCallback;
	private Action<Text> endCountDownCallback;
	private bool forceToCycleEveryFrames;
	private bool counting;
	private float nextTickTime;

	public void Init(DateTime endDtm, Action<TimeSpan, Text> updateCallback = null, Action<Text> endCountDownCallback = null, bool forceToCycleEveryFrames = false)
	{
		// Uses the serialized _text, or a Text on this object when none is set.
		Begin(endDtm, this._text != null ? this._text : GetComponent<Text>(), updateCallback, endCountDownCallback, forceToCycleEveryFrames);
	}

	// shows the time left in remainTimeText (if any) and calls updateCallback once the time is reached
	public void Init(DateTime endDtm, Text remainTimeText, Action<Text> updateCallback)
	{
		Begin(endDtm, remainTimeText, (span, t) =>
		{
			if (t != null)
			{
				t.text = ST.GetFormattedRemainTime(span);
			}
		}, updateCallback, false);
	}

	public void SetDisable()
	{
		// Stops ticking without calling the end callback.
		this.counting = false;
	}

	private void Begin(DateTime endDtm, Text remainTimeText, Action<TimeSpan, Text> updateCallback, Action<Text> endCountDownCallback, bool forceToCycleEveryFrames)
	{
		this.endDtm = endDtm;
		this.remainTimeText = remainTimeText;
		this.updateCallback = updateCallback;
		this.endCountDownCallback = endCountDownCallback;
		this.forceToCycleEveryFrames = forceToCycleEveryFrames;
		this.counting = true;
		// Ticks at once, so the text is correct before the first Update.
		Tick();
	}

	void Update()
	{
		// Ticks about once a second of real time, unaffected by Time.timeScale, unless every frame
		// is forced.
		if (this.counting && (this.forceToCycleEveryFrames || Time.realtimeSinceStartup >= this.nextTickTime))
		{
			Tick();
		}
	}

	private void Tick()
	{
		this.nextTickTime = Time.realtimeSinceStartup + 1f;
		// DateTime.MaxValue means no end. remain becomes TimeSpan.MaxValue, so the count never
		// finishes.
		TimeSpan remain = this.endDtm == DateTime.MaxValue ? TimeSpan.MaxValue : this.endDtm - Util.SyncUtcNow;
		if (remain > TimeSpan.Zero)
		{
			this.updateCallback.CallIfNotNull(remain, this.remainTimeText);
			return;
		}
		// stop first: the end callback may start a new count
		this.counting = false;
		this.endCountDownCallback.CallIfNotNull(this.remainTimeText);
	}
}
