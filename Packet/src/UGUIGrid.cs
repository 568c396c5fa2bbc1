/*
 * Setting repositionNow defers the layout to the next LateUpdate, which clears the flag and runs
 * Reposition once; Reposition can also be called directly.
 */
using UnityEngine;

// Lays its active children out in cells when repositionNow is set.
public class UGUIGrid : MonoBehaviour
{
	public bool repositionNow = false;
	public bool horizontal = true;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	void LateUpdate()
	{
		if (this.repositionNow)
		{
			this.repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		int x = 0;
		int y = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			child.localPosition = this.horizontal
				? new Vector3(this.cellWidth * x, -this.cellHeight * y, 0f)
				: new Vector3(this.cellWidth * y, -this.cellHeight * x, 0f);
			// maxPerLine 0 never wraps, so every cell sits on one line; with 3, the fourth active
			// child starts a new line at (0, -cellHeight).
			if (++x >= this.maxPerLine && this.maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
