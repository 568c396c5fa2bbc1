using System;
using UnityEngine.UI;

// A ScrollRect that reports every scroll to onUpdateCallback.
public class ScrollRectEx : ScrollRect
{
	public Action onUpdateCallback;

	protected override void Awake()
	{
		base.Awake();
		// The field is read on each change, so onUpdateCallback can be set or replaced after
		// Awake.
		onValueChanged.AddListener(_ => this.onUpdateCallback.CallIfNotNull());
	}
}
