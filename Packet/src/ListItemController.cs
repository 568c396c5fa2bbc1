using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps one placeholder per row and attaches views only to rows in or near the viewport. Detached
/// views wait in a recycler.
/// </summary>
public class ListItemController
{
	protected IListView view;
	private bool isContainerModified = false;

	public List<ListItemPlaceholder> mListItems = new List<ListItemPlaceholder> ();
	/// <summary>
	/// Keyed by the row index a view last showed, so a returning row gets its own view back first.
	/// </summary>
	private Dictionary<int, ListItemContext> recycler = new Dictionary<int, ListItemContext>();
	/// <summary>
	/// Opposite extremes make the first UpdateItemVisibility pass get past the unchanged-range
	/// exit.
	/// </summary>
	private float lastMin = float.MaxValue, lastMax = float.MinValue;
	private RectTransform _scrollRectTransform;

	public ListItemController ()
	{
	}

	public ListItemController (IListView view)
	{
		this.view = view;
	}

	public void OnListClear ()
	{
		for (int i = 0; i < mListItems.Count; i++) {
			DetachContent (i);
		}
		mListItems.Clear ();
	}

	public void OnListAdd (bool instantiateNow = true)
	{
		mListItems.Add (new ListItemPlaceholder ());
		int index = mListItems.Count - 1;
		if (instantiateNow) {
			AttachContent (index, true);
		}
	}

	public void OnListInsert (int index, bool instantiateNow = true)
	{
		mListItems.Insert (index, new ListItemPlaceholder ());
		if (instantiateNow) {
			AttachContent (index, true);
		}
	}

	public void OnListRemoveAt (int index, bool instantiateNow = true)
	{
		// Detach first, because DetachContent looks the row up by this index.
		DetachContent (index);
		mListItems.RemoveAt (index);
		if (instantiateNow) {
			// UpdateItemVisibility only covers rows 1..count-2, so a new first or last row is
			// attached here.
			if (index == 0 && mListItems.Count > 0) {
				AttachContent (0, false);
			} else if (index == mListItems.Count && mListItems.Count > 0) { // index is already reduced
				AttachContent (mListItems.Count - 1, false);
			}
		}
	}

	public void OnListModify (int index, bool instantiateNow = true)
	{
		// Without instantiateNow, only a row already showing a view is refilled.
		if (instantiateNow || mListItems [index].context != null) {
			AttachContent (index, true);
		}
	}

	/**
	 * Instantiate a gameObject, reuse one from recycler if present.
	 */
	private ListItemContext ActivateContext (Vector3 localPosition, int index)
	{
		if (recycler.Count > 0) {
			KeyValuePair<int, ListItemContext> pair;
			ListItemContext value;
			if (recycler.TryGetValue (index, out value)) { // try find item with same index
				pair = new KeyValuePair<int, ListItemContext> (index, value);
			} else { // fall back if no item with same index is found
				pair = recycler.First ();
			}

			var gameObj = pair.Value.gameObject.transform;
			gameObj.gameObject.SetActive (true);
			gameObj.localPosition = localPosition;
			gameObj.localRotation = Quaternion.identity;
			gameObj.localScale = Vector3.one;
			recycler.Remove (pair.Key);
			return pair.Value;
		} else {
			return ObjectPool.SpawnChild (view.gameObject, view.GetListItemTemplate ().gameObject, localPosition).GetComponent<ListItemContext> ();
		}
	}

	/**
	 * Recycle a gameObject so it can be reused later
	 */
	private void DeactivateContext (ListItemContext context, int index)
	{
		context.gameObject.SetActive (false);
		recycler [index] = context;
	}

	/**
	 * Destroy objects in recycler to avoid memory waste
	 */
	private void EmptyRecycler ()
	{
		foreach (var pair in recycler) {
			ObjectPool.Unspawn (pair.Value.gameObject);
		}
		recycler.Clear ();
	}

	public void AttachContent (int index, bool forceUpdateData)
	{
		var needUpdate = forceUpdateData;

		ListItemPlaceholder item = mListItems [index];
		ListItemContext listItemContext = item.context;
		if (!IsContentAttached (index)) {
			listItemContext = ActivateContext (item.localPosition, index);
			listItemContext.name = index.ToString ();
			item.context = listItemContext;
			needUpdate = true;
			isContainerModified = true;
			// especial op for GetterableContext
			var getterableCtx = listItemContext as ListItemSizeGetterableContext;
			// A sizeable row with unknown bounds is shifted right by INITLOCALPOS and stays out of
			// sight until it is laid out.
			if (getterableCtx != null&&!item.isBoundsSet) {
				item.localPosition = new Vector2 (item.localPosition.x + ListItemSizeGetterableContext.INITLOCALPOS, item.localPosition.y);
				(listItemContext as ListItemSizeGetterableContext).SetIsPositioned (true);
			}
		}
		if (needUpdate) {
			view.GetListItemSource ().FillContext (index, listItemContext);
			if (forceUpdateData) {
				item.InvalidateBounds (); // bounds of content may change after content being updated, so mark bounds invalid
			}
		}
	}

	public void DetachContent (int index)
	{
		if (IsContentAttached (index)) {
			var content = mListItems [index].context;
			content.name = "detached_" + index;
			DeactivateContext (content, index);
			ListItemPlaceholder item = mListItems [index];
			item.context = null;
			isContainerModified = true;
		}
	}

	public bool IsContentAttached (int index)
	{
		var item = mListItems [index];
		var context = item.context;
		if (context == null) {
			return false;
		}
		// A view held by the recycler counts as detached, even if this slot still refers to it.
		if (recycler.ContainsValue (context)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rows 0 and count-1 lie outside the range UpdateItemVisibility scans, so they are attached
	/// here.
	/// </summary>
	public void EnsureBoundaryItemVisible ()
	{
		int count = mListItems.Count;
		if (count > 0) {
			AttachContent (0, false);
		}
		if (count > 1) {
			AttachContent (count - 1, false);
		}
	}

	/**
	 * View position is out of range of content -> Detach content at both sides until an attached content comes.
	 * Else -> Detach all content outside of visible area, if there is an attached content.
	 * 
	 * position is set prev: itemA  attached -> scrolling -> itemB attached -> ... -> itemN -> visible
	 */
	public void UpdateItemVisibility (bool isItemPositionDirty)
	{
		isContainerModified = false;
		// reset position range of scrollrect in localSpace
		Vector3[] corners = new Vector3[4];
		if (_scrollRectTransform == null) {
			_scrollRectTransform = view.GetScrollRect ().GetComponent<RectTransform> ();
		}
		_scrollRectTransform.GetWorldCorners (corners);
		// corners[0] : BottomLeft, [1] : TopLeft, [2] : TopRight, [3] : BottomRight
		for (int cornerIndex = 0; cornerIndex < 4; ++cornerIndex) {
			var corner = corners [cornerIndex];
			corner = view.cachedTransform.InverseTransformPoint (corner);
			corners [cornerIndex] = corner;
		}
		// Each row's y is its top, and the row extends down by rect.height. The viewport is
		// widened by the margin at both ends.
		var min = corners [0].y - view.GetViewMarginY ();
		var max = corners [2].y + view.GetViewMarginY ();
		if (min == lastMin && max == lastMax && !isItemPositionDirty) {
			return;// no need to update
		}
		// Binary search over rows 1..count-2, ordered top to bottom. With a count of 2 or less,
		// curItemIndex is 0 and every loop below is empty.
		int count = mListItems.Count;
		// +1: position of item may not be as transform, so lost a frame if not covered
		// Fond a currently visible(not visible, actually)
		int itemStartIndex = 1;
		int itemEndIndex = count - 2;
		int curItemIndex = (itemStartIndex + itemEndIndex) / 2; // start from the middle

		while (itemStartIndex < itemEndIndex) {
			curItemIndex = (itemStartIndex + itemEndIndex) / 2;
			ListItemPlaceholder curItem = mListItems [curItemIndex];
			float itemPos = curItem.localPosition.y;
			if (itemPos < min) {
				itemEndIndex = curItemIndex - 1;
			} else if (itemPos - curItem.rect.height > max) {
				itemStartIndex = curItemIndex + 1;
			} else {
				break; // something in the middle 
			}
		}
		bool hasAttachedInVisibleRange = false;
		int attachedItemStartIndex = curItemIndex;
		// The first loop stops i on the first row wholly above max, or on 0.
		int i = curItemIndex;
		// section manner
		for (; i >= 1; --i) {
			ListItemPlaceholder item = mListItems [i];
			if (item.localPosition.y - item.rect.height > max) {
				break;
			}
			if (IsContentAttached (i)) {
				hasAttachedInVisibleRange = true;
			}
		}
		attachedItemStartIndex = i;

		int attachedItemEnddIndex = curItemIndex + 1;
		// i stops on the first row wholly below min, or on count-1.
		for (i = curItemIndex + 1; i <= count - 2; ++i) {
			ListItemPlaceholder item = mListItems [i];
			if (item.localPosition.y < min) {
				break;
			}
			if (IsContentAttached (i)) {
				hasAttachedInVisibleRange = true;
			}
		}
		attachedItemEnddIndex = i;

		// When positions are dirty or nothing in range is attached, every row outside the range is
		// detached. Otherwise only the attached run next to the range is detached, since rows
		// beyond it were detached on earlier passes.
		if (isItemPositionDirty || !hasAttachedInVisibleRange) { // no content visible, view is out of range
			for (i = attachedItemStartIndex; i >= 1; --i) {
				DetachContent (i);
			} 
			for (i = attachedItemEnddIndex; i <= count - 2; ++i) {
				DetachContent (i);
			}
		} else { // extended search range
			for (i = attachedItemStartIndex; i >= 1; --i) {
				if (!IsContentAttached (i)) {
					break;
				}
				DetachContent (i);
			} 
			for (i = attachedItemEnddIndex; i <= count - 2; ++i) {
				if (!IsContentAttached (i)) {
					break;
				}
				DetachContent (i);
			}
		}

		// Both bounds are exclusive: each is the first row outside the range.
		for (i = attachedItemStartIndex + 1; i <= attachedItemEnddIndex - 1; ++i) {
			AttachContent (i, false);
		}
		if (isItemPositionDirty) { // only empty recycler when needed
			EmptyRecycler ();
		}

		lastMin = min;
		lastMax = max;
	}

	public bool IsContainerModified ()
	{
		return isContainerModified;
	}
}
