/*
 * A grid of variable-height items stacked in one column inside a ScrollRectEx. Insert, remove and
 * clear mark data dirty, and LateUpdate then runs Reposition. Reposition starts a coroutine that
 * waits for item sizes, lays items out top to bottom, sizes the grid and shifts it for items
 * prepended above origin. The scroll rect's update callback fires onScrollTop or onScrollBottom
 * near either end, each guarded by a lock. The scroll-to helpers wait until ingPosition clears
 * before moving the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("UI/VariableSizeGridEx")]
public class UIVariableSizeGridEx : UIGridEx
{
    RectTransform gridRectTransform;
    RectTransform viewPortRectTransform;
    ScrollRectEx _scollRect;
    /// <summary>
    /// Count of items inserted at or before the front since the last layout. SetGridSize shifts the
    /// grid by their heights and resets it to 0.
    /// </summary>
    int origin;

    public bool  growBidirectional = true;
    public Vector2 padding = Vector2.zero;

    public Action onScrollTop;
    public Action onScrollBottom;

    /// <summary>
    /// Both locks start closed, so nothing fires until UnlockScrollEvents runs or the grid moves
    /// more than eventUnlockDelta from lastPos.
    /// </summary>
    bool scrollTopLock = true;
    bool scrollBottomLock = true;
    float eventUnlockDelta = 200f;
    float scrollEventFireCritic = 100f;
    float lastPos;
    bool ingPosition;

    public float uppendSize;

    protected override void Awake()
    {
        base.Awake();

        gridRectTransform = GetComponent<RectTransform>();
        viewPortRectTransform = transform.parent.GetComponent<RectTransform>();
        _scollRect = GetComponentInParent<ScrollRectEx>();

        if (_scollRect != null)
            _scollRect.onUpdateCallback = UpdateCallback;
    }

    void UpdateCallback()
    {
        // The grid's y is 0 at the top and grows as content scrolls up; ScrollToBottom sets it to
        // grid height minus viewport height.
        float topPos = transform.localPosition.y;

        // Example: unlocked with topPos 80 (below 100) locks, records lastPos and fires the top
        // event. Each call fires at most one event.
        if(!scrollTopLock && topPos < scrollEventFireCritic)
        {
            scrollTopLock = true;
            lastPos = topPos;
            onScrollTop.CallIfNotNull();
            return;
        }

        
        float marginToBottom = GetMarginFromBottom();

        if (!scrollBottomLock && marginToBottom < scrollEventFireCritic)
        {
            scrollBottomLock = true;

            lastPos = topPos;
            onScrollBottom.CallIfNotNull();
            return;
        }

        // Overscroll past either end never unlocks.
        if (topPos < 0 || marginToBottom < 0)
            return;
        
        // Unlocks only after moving more than 200 from where the last event fired: top fired at 80
        // unlocks once y passes 280. Both locks reopen together.
        if(Math.Abs(topPos - lastPos) > eventUnlockDelta)
        {
            if (scrollTopLock || scrollBottomLock)
            {
                UnlockScrollEvents();
            }
        }
    }

    public void UnlockScrollEvents()
    {
        scrollTopLock = false;
        scrollBottomLock = false;
    }

    void InitForScrollEvents()
    {
        scrollTopLock = true;
        scrollBottomLock = true;
        lastPos = transform.localPosition.y;
    }

    public override void OnListClear()
    {
        controller.OnListClear();
        origin = 0;

        InitForScrollEvents();

        isDataDirty = true;
    }

    public override void OnListInsert(int index)
    {
        controller.OnListInsert(index, true);
        // With growBidirectional, an insert at or before origin pushes it. With origin 0,
        // inserting at 0 makes it 1, and SetGridSize then moves the grid by item 0's height plus
        // padding.
        if (growBidirectional && index <= origin)
        {
            origin++;
        }
        isDataDirty = true;
    }

    public override void OnListRemoveAt(int index)
    {
        controller.OnListRemoveAt(index, true);
        // Only removals strictly before origin pull it back.
        if (growBidirectional && index < origin)
        {
            origin--;
        }
        isDataDirty = true;
    }

    /// <summary>
    /// forceAlign is ignored; layout always runs in the coroutine.
    /// </summary>
    protected override void ResetPosition(bool forceAlign=false)
    {
        StartCoroutine(ResetPositionCoroutine());
    }

    IEnumerator ResetPositionCoroutine()
    {
        // Stays true until layout ends; _ScrollToElemIdx and _ScrollToBottom wait on it.
        ingPosition = true;

        bool allSet = true;
        var listItems = controller.mListItems;
        int cnt = listItems.Count;
        var startTm = Time.realtimeSinceStartup;
        int x;
        int y;
        int maxX;
        int maxY;
        // Each frame, this checks every placeholder. One with no context and no bounds, or with a
        // context not yet size-gettable, fails the pass. After 2 real-time seconds, layout
        // proceeds anyway. Contexts must be ListItemSizeGetterableContext.
        do
        {
            repositionNow = false;
            cnt = listItems.Count;
            x = 0;
            y = 0;
            maxX = 0;
            maxY = 0;

            allSet = true;
            for (int i = 0; i < cnt; ++i)
            {
                ListItemPlaceholder placeholder = listItems[i];
                if (placeholder.context == null && !placeholder.isBoundsSet)
                {
                    allSet = false;
                    break;
                }

                if (placeholder.context != null)
                {
                    ListItemSizeGetterableContext context = placeholder.context as ListItemSizeGetterableContext;
                    if (!context.IsSizeGettable())
                    {
                        allSet = false;
                        break;
                    }
                }
            }

            yield return null;

        } while (!allSet && startTm + 2.0f > Time.realtimeSinceStartup);

        cnt = listItems.Count;

        // Stacks items downward from padding.y. With padding.y 10 and heights 100 and 50, items
        // sit at y -10 and -120, and yOffset ends at 180.
        float yOffset = padding.y;

        for (int i = 0; i < cnt; ++i)
        {
            ListItemPlaceholder placeholder = listItems[i];
            if (placeholder.context != null)
            {
                ListItemSizeGetterableContext context = placeholder.context as ListItemSizeGetterableContext;
                // Bound items refresh their rect from the live context; unbound ones keep their
                // last rect.
                placeholder.rect = context.GetTotalRect();
            }

            Vector3 pos = Vector3.zero;
            pos.y = -yOffset;
            placeholder.localPosition = pos;
            yOffset += placeholder.rect.height + padding.y;

            // x and y only feed maxX and maxY for the pivot correction below; item x positions
            // stay 0.
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);

            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }

        // Apply constraint through the corners
        {
            Vector2 pivotOffset = gridRectTransform.pivot;
            float fx, fy;

            // With a top-left pivot (0, 1), fx and fy both come out 0, so positions stay as
            // stacked.
            if (arrangement == Arrangement.Horizontal)
            {
                fx = Mathf.Lerp(0f, maxX * cellWidth, pivotOffset.x);
                fy = Mathf.Lerp(-maxY * cellHeight, 0f, pivotOffset.y);
            }
            else
            {
                fx = Mathf.Lerp(0f, maxY * cellWidth, pivotOffset.x);
                fy = Mathf.Lerp(-maxX * cellHeight, 0f, pivotOffset.y);
            }

            for (int i = 0; i < listItems.Count; ++i)
            {
                ListItemPlaceholder placeholder = listItems[i];
                Vector3 pos = placeholder.localPosition;
                pos.x -= fx;
                pos.y -= fy;
                placeholder.localPosition = pos;
            }
        }

        SetGridSize();

        ingPosition = false;
        // Makes the next LateUpdate push the new positions through UpdateItemVisibility.
        isItemPositionDirty = true;
    }

    protected virtual void SetGridSize()
    {
        int totalDataCnt = controller.mListItems.Count;

        if (totalDataCnt > 0)
        {
            // Height is padding.y once plus padding.y and the height of each item with bounds.
            // Padding 10 with heights 100 and 50 gives 180, matching the layout above. An empty
            // list zeroes both axes.
            float gridHeight = padding.y;
            for (int i=0;i< totalDataCnt; ++i)
            {
                gridHeight += padding.y;
                ListItemPlaceholder item = controller.mListItems[i];
                if (item.isBoundsSet)
                    gridHeight += item.rect.height;
            }

            gridRectTransform.sizeDelta = new Vector2(gridRectTransform.sizeDelta.x, gridHeight);
        }
        else
        {
            gridRectTransform.sizeDelta = Vector2.zero;
        }

        int offset = 0;

        // Sums padding plus height of the first origin items, truncated to int per item. The grid
        // moves up by this so visible content stays in place. Example: one prepended 100-high item
        // with padding 10 moves it by 110.
        for (int i=0;i<origin;++i)
        {
            offset +=  (int)(padding.y + controller.mListItems[i].rect.height);
        }

        if (origin > 0 && offset > 0)
        {
            uppendSize += offset;
        }
        origin = 0;

        gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, gridRectTransform.localPosition.y + offset);
    }

    public void  AdjustPositionWhenDragging()
    {
        // Moves this transform by uppendSize from the grid's current y. gridRectTransform is this
        // object's own RectTransform, so each call adds the sum again.
        transform.localPosition = new Vector2(gridRectTransform.localPosition.x, gridRectTransform.localPosition.y + uppendSize);
    }

    [ContextMenu("Execute")]
    public override void Reposition()
    {
        // In edit mode the base layout is used instead.
        if (!Application.isPlaying)
        {
            base.Reposition();
            return;
        }

        if (Application.isPlaying && !mInitDone && NGUITools.GetActive(gameObject)) 
            Init();

        // onReposition runs right after the coroutine starts, before the new layout is applied.
        controller.EnsureBoundaryItemVisible();
        ResetPosition();

        if (onReposition != null)
            onReposition();
    }

    float GetMarginFromBottom()
    {
        float viewPortHeight = viewPortRectTransform.rect.height;
        float gridTotalHeight = gridRectTransform.rect.height;
        float y = transform.localPosition.y; 

        // Example: grid 1000, viewport 400 and y 550 give a margin of 50, which is under 100 and
        // fires the bottom event.
        float margin = gridTotalHeight - (y + viewPortHeight);

        return margin;
    }

    public void ScrollToElemIdx(int idx, Action<ListItemContext> callback = null)
    {
        StartCoroutine(_ScrollToElemIdx(idx, callback));
    }

    IEnumerator _ScrollToElemIdx(int idx, Action<ListItemContext> callback = null)
    {
        yield return null;
        while(ingPosition)
        {
            yield return null;
        }
        yield return null;

        float yPos = 0;

        while (true)
        {
            yPos = controller.mListItems[idx].localPosition.y;

            // A target still within 10 of y 0 is treated as not yet placed, and the loop polls
            // each frame. Index 0 is accepted at once.
            if(Mathf.Abs(yPos) < 10f && idx != 0)
            {
                yield return null;
                continue;
            }
            else
            {
                break;
            }
        }

        // Leaves 20 units above the item: an item at -330 yields 310.
        yPos = Mathf.Abs(yPos) - 20;

        float viewPortHeight = viewPortRectTransform.rect.height;
        float gridTotalHeight = gridRectTransform.rect.height;

        _scollRect.StopMovement();
        // If enough content lies below, the item goes to the top. Shorter content resets to 0;
        // otherwise the grid clamps to the bottom. With grid 1000, viewport 400 and yPos 800, it
        // sets 600.
        if (gridTotalHeight - yPos > viewPortHeight)
            gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, yPos);
        else if (gridTotalHeight < viewPortHeight)
            gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, 0);
        else
            gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, gridTotalHeight - viewPortHeight);

        // Waits until a cell is bound to the target so the callback gets a live context.
        while (controller.mListItems[idx].context == null)
        {
            yield return null;
        }

        callback.CallIfNotNull(controller.mListItems[idx].context);
    }

    public void ScrollToTop()
    {
        gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, 0);
    }

    public void ScrollToBottom(Action callback = null) 
    {
        StartCoroutine(
        _ScrollToBottom(callback));
    }        

    IEnumerator _ScrollToBottom(Action callback = null)
    {
        yield return null;
        while(ingPosition)
        {
            yield return null;
        }
        yield return null;
        
        _scollRect.StopMovement();

        float viewPortHeight = viewPortRectTransform.rect.height;
        float gridTotalHeight = gridRectTransform.rect.height;

        // Content no taller than the viewport leaves the position unchanged.
        if (gridTotalHeight > viewPortHeight)
            gridRectTransform.localPosition = new Vector2(gridRectTransform.localPosition.x, gridTotalHeight - viewPortHeight);

        callback.CallIfNotNull();
    }

    public bool  IsAtBottom()
    {
        // Within 50 of the maximum scroll counts as bottom, and content shorter than the viewport
        // is always at bottom.
        float errorGap = 50f;

        float viewPortHeight = viewPortRectTransform.rect.height;
        float gridTotalHeight = gridRectTransform.rect.height;

        if (gridTotalHeight < viewPortHeight)
            return true;

        float maxTop = gridTotalHeight - viewPortHeight;

        bool res = (Mathf.Abs(maxTop - gridRectTransform.localPosition.y) < errorGap);

        return res;
    }

 	public override void LateUpdate()
	{
        // Batches all list changes made in a frame into one Reposition.
        if (isDataDirty)
        {
            Reposition ();
            isDataDirty = false;
            isItemPositionDirty = true;
        }
        controller.UpdateItemVisibility(isItemPositionDirty);
        isItemPositionDirty = false;

        if (controller.IsContainerModified() && _spriteMask != null)
            _spriteMask.update();
	}
}
