using UnityEngine;

// A list row's slot in a grid: where it goes and how big it is, and the context shown in it (null while detached).
public class ListItemPlaceholder
{
	public ListItemContext context;
	public bool isBoundsSet;

	private Vector3 _localPosition;
	private Rect _rect;

	public Vector3 localPosition
	{
		get
		{
			return this._localPosition;
		}
		set
		{
			this._localPosition = value;
			// Moving the slot moves an attached view too, so the two stay together.
			if (this.context != null)
			{
				this.context.transform.localPosition = value;
			}
		}
	}

	public Rect rect
	{
		get
		{
			return this._rect;
		}
		set
		{
			this._rect = value;
			// Any assigned rect counts as measured until InvalidateBounds is called.
			this.isBoundsSet = true;
		}
	}

	// the content changed, so its size is to be measured again
	public void InvalidateBounds()
	{
		this.isBoundsSet = false;
	}
}
