/*
 * List events from the source go to the controller, and the ones that change the row count set
 * isDataDirty. The next LateUpdate then runs Reposition, which lets the controller settle its
 * boundary items, lays out every placeholder, resizes the RectTransform and marks positions dirty.
 * The same LateUpdate passes that flag to UpdateItemVisibility, then clears it. It also refreshes
 * the sprite mask when the controller reports its container changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A grid of list rows fed by the ListItemSource beside it: cells of cellWidth x cellHeight, maxPerLine per line,
// only the rows inside the scroll view get a context (ListItemController), and it can scroll a row to the center.
public class UIGridEx : MonoBehaviour, IGrid, IListView
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public float startPadding = 0f;
	public float viewMarginY = 0f;
	public ListItemContext listItemTemplate;
	public SpriteMask _spriteMask;
	public bool repositionNow = false;
	public Action onReposition;

	/// <summary>
	/// Set by the list events that change the row count and consumed by LateUpdate.
	/// </summary>
	[NonSerialized]
	public bool isDataDirty;
	/// <summary>
	/// Tells the controller's visibility pass that row positions moved; it is set by ResetPosition
	/// and after centering, and cleared every LateUpdate.
	/// </summary>
	[NonSerialized]
	public bool isItemPositionDirty;
	protected bool mInitDone;

	private ListItemController _controller;
	private ScrollRect _scrollRect;
	private Transform _cachedTransform;

	public ListItemController controller
	{
		get
		{
			// Created on first use, so it exists whichever member is touched first.
			if (this._controller == null)
			{
				this._controller = new ListItemController(this);
			}
			return this._controller;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (this._cachedTransform == null)
			{
				this._cachedTransform = transform;
			}
			return this._cachedTransform;
		}
	}

	protected virtual void Awake()
	{
		Init();
	}

	protected void Init()
	{
		this.mInitDone = true;
		this._scrollRect = GetComponentInParent<ScrollRect>();
	}

	public ListItemSource GetListItemSource()
	{
		return GetComponent<ListItemSource>();
	}

	public ListItemContext GetListItemTemplate()
	{
		return this.listItemTemplate;
	}

	public ScrollRect GetScrollRect()
	{
		if (this._scrollRect == null)
		{
			this._scrollRect = GetComponentInParent<ScrollRect>();
		}
		return this._scrollRect;
	}

	public float GetViewMarginY()
	{
		return this.viewMarginY;
	}

	public Transform GetChild(int index)
	{
		return transform.GetChild(index);
	}

	public virtual void OnListClear()
	{
		this.controller.OnListClear();
		this.isDataDirty = true;
	}

	public virtual void OnListAdd()
	{
		this.controller.OnListAdd(true);
		this.isDataDirty = true;
	}

	public virtual void OnListInsert(int index)
	{
		this.controller.OnListInsert(index, true);
		this.isDataDirty = true;
	}

	public virtual void OnListRemoveAt(int index)
	{
		this.controller.OnListRemoveAt(index, true);
		this.isDataDirty = true;
	}

	public virtual void OnListModify(int index)
	{
		// No dirty flag here: cells have a fixed size, so a changed row keeps its place.
		this.controller.OnListModify(index, true);
	}

	[ContextMenu("Execute")]
	public virtual void Reposition()
	{
		// Reposition can run from the context menu or before Awake, so Init runs here if needed.
		if (!this.mInitDone)
		{
			Init();
		}
		this.controller.EnsureBoundaryItemVisible();
		ResetPosition();
		if (this.onReposition != null)
		{
			this.onReposition();
		}
	}

	// lays the rows out cell by cell from the top-left, and sizes the grid to them
	protected virtual void ResetPosition(bool forceAlign = false)
	{
		var listItems = this.controller.mListItems;
		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		for (int i = 0; i < listItems.Count; ++i)
		{
			ListItemPlaceholder placeholder = listItems[i];
			placeholder.rect = new Rect(0f, 0f, this.cellWidth, this.cellHeight);
			// Horizontal fills along x and wraps downward; Vertical fills downward and wraps to
			// the right; startPadding shifts the start of the fill direction.
			placeholder.localPosition = this.arrangement == Arrangement.Horizontal
				? new Vector3(this.startPadding + this.cellWidth * x, -this.cellHeight * y, 0f)
				: new Vector3(this.cellWidth * y, -this.startPadding - this.cellHeight * x, 0f);

			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			// maxPerLine 0 never wraps, giving a single line.
			if (++x >= this.maxPerLine && this.maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		var rectTransform = GetComponent<RectTransform>();
		if (rectTransform != null)
		{
			// For example, 7 rows with maxPerLine 3 and 200-unit cells in Horizontal give maxX 2,
			// maxY 2 and a size of (startPadding + 600, 600); no rows give (startPadding, 0).
			int lines = listItems.Count == 0 ? 0 : maxY + 1;
			int perLine = listItems.Count == 0 ? 0 : maxX + 1;
			rectTransform.sizeDelta = this.arrangement == Arrangement.Horizontal
				? new Vector2(this.startPadding + this.cellWidth * perLine, this.cellHeight * lines)
				: new Vector2(this.cellWidth * lines, this.startPadding + this.cellHeight * perLine);
		}
		this.isItemPositionDirty = true;
	}

	public virtual void LateUpdate()
	{
		if (this.isDataDirty || this.repositionNow)
		{
			this.repositionNow = false;
			this.isDataDirty = false;
			Reposition();
		}
		if (GetScrollRect() != null)
		{
			// Without a ScrollRect there is no view to test against, so visibility is not updated.
			this.controller.UpdateItemVisibility(this.isItemPositionDirty);
		}
		this.isItemPositionDirty = false;

		if (this.controller.IsContainerModified() && this._spriteMask != null)
		{
			this._spriteMask.update();
		}
	}

	// scrolls so that the row at index is in the middle of the view, over duration seconds
	public void SetCenterItemByIndex(int index, float duration = 0.3f)
	{
		// Cancels any centering still running.
		StopAllCoroutines();
		StartCoroutine(CenterItem(index, duration));
	}

	private System.Collections.IEnumerator CenterItem(int index, float duration)
	{
		// rows are laid out in the next LateUpdate
		while (this.isDataDirty || this.repositionNow)
		{
			yield return null;
		}
		var listItems = this.controller.mListItems;
		var scrollRect = GetScrollRect();
		if (scrollRect == null || index < 0 || index >= listItems.Count)
		{
			yield break;
		}
		var viewport = scrollRect.GetComponent<RectTransform>().rect;
		Vector3 itemPos = listItems[index].localPosition;
		Vector3 from = transform.localPosition;
		Vector3 to = from;
		// Scrolls along the axis the content grows along: x for a single Horizontal line or for
		// wrapped Vertical columns, y otherwise.
		if ((this.arrangement == Arrangement.Horizontal) == (this.maxPerLine <= 0))
		{
			// Puts the cell centre at the viewport centre: item x 600, cell 200 and viewport 400
			// give x -500.
			to.x = -(itemPos.x + this.cellWidth / 2f) + viewport.width / 2f;
		}
		else
		{
			// Item y is the cell's top edge; item y -400, cell 200 and viewport 600 give 200.
			to.y = -(itemPos.y - this.cellHeight / 2f) - viewport.height / 2f;
		}
		// Stops scroll inertia so it does not fight the tween.
		scrollRect.StopMovement();
		yield return Util.RollUp(this, duration, from, to, v => transform.localPosition = v);
		// Rows may have moved into or out of view, so the next LateUpdate checks visibility again.
		this.isItemPositionDirty = true;
	}
}
