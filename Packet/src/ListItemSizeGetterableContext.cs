using UnityEngine;

// A list row whose size comes from its content (chat balloons); the grid lays it out once the size is known.
public class ListItemSizeGetterableContext : ListItemContext
{
	// x offset that keeps a new row out of sight until it is positioned
	public const float INITLOCALPOS = 10000f;

	protected bool isPositioned;

	public void SetIsPositioned(bool isPositioned)
	{
		this.isPositioned = isPositioned;
	}

	public virtual Rect GetTotalRect()
	{
		return GetComponent<RectTransform>().rect;
	}

	public virtual bool IsSizeGettable()
	{
		Rect totalRect = GetTotalRect();
		// A zero-by-zero rect means layout has not sized the row yet; one nonzero side is enough.
		return totalRect.width != 0f || totalRect.height != 0f;
	}
}
