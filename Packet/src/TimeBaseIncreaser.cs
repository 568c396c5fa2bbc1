using System;

// A value that grows by one every replenishGetter() seconds since lastUpdate, up to maxValueGetter() (energy).
// value and lastUpdate come from the server; the getters are bound by the client.
public class TimeBaseIncreaser
{
	public class CurrentValue
	{
		public int valueCurrent;
		public TimeSpan refillTimeLeft;
	}

	/// <summary>
	/// -1 until first assigned.
	/// </summary>
	private int _value = -1;

	public DateTime lastUpdate;

	public Func<int> maxValueGetter;
	public Func<int> replenishGetter;

	public event Action OnChange;

	public int value
	{
		get
		{
			return this._value;
		}
		set
		{
			this._value = value;
			if (this.OnChange != null)
			{
				this.OnChange();
			}
		}
	}

	public int GetMaxValue()
	{
		// Without a getter, the max is the value itself, so nothing ever grows.
		return this.maxValueGetter == null ? this._value : this.maxValueGetter();
	}

	// the value now, counting what grew since lastUpdate, and the time to the next +1
	public CurrentValue GetCurrentValue()
	{
		var current = new CurrentValue { valueCurrent = this._value, refillTimeLeft = TimeSpan.Zero };
		int max = GetMaxValue();
		int replenishSec = this.replenishGetter == null ? 0 : this.replenishGetter();
		// At or above max, or with no replenish time, nothing grows and refillTimeLeft stays zero.
		if (this._value >= max || replenishSec <= 0)
		{
			return current;
		}
		// A lastUpdate in the future counts as no time passed. e.g. value 3, max 10, replenish 300
		// s, 700 s elapsed: grown 2, value 5, next +1 in 300 × 3 − 700 = 200 s.
		double elapsedSec = Math.Max(0, (Util.SyncUtcNow - this.lastUpdate).TotalSeconds);
		int grown = (int)(elapsedSec / replenishSec);
		current.valueCurrent = Math.Min(max, this._value + grown);
		if (current.valueCurrent < max)
		{
			current.refillTimeLeft = TimeSpan.FromSeconds(replenishSec * (grown + 1) - elapsedSec);
		}
		return current;
	}

	// takes what grew since lastUpdate into value, moving lastUpdate on by the time that growth took
	public TimeBaseIncreaser UpdateValueLastUpdateTime()
	{
		var current = GetCurrentValue();
		int grown = current.valueCurrent - this._value;
		if (grown > 0)
		{
			// At max the clock restarts now. Below max, lastUpdate moves by whole periods so the
			// partial one carries over, e.g. 2 grown at 300 s moves it 600 s.
			this.lastUpdate = current.valueCurrent >= GetMaxValue()
				? Util.SyncUtcNow
				: this.lastUpdate.AddSeconds(grown * this.replenishGetter());
			this.value = current.valueCurrent;
		}
		return this;
	}

	// the server's value after a use; the use is logged
	public void SetValueAndUpdateTimeForMinus(int value, DateTime lastUpdate, EnergyUseType useType)
	{
		// Growth is folded in first, so only the server's drop is logged, e.g. 5 now and the
		// server says 3: 2 logged.
		int used = UpdateValueLastUpdateTime()._value - value;
		this.lastUpdate = lastUpdate;
		this.value = value;
		if (used > 0)
		{
			PhoneInterface.logProvider.LogEnergyUse(used, useType);
		}
	}
}
