/*
 * Snaps a scrolling grid so that one item sits centered in its ScrollRect. OnDrag and OnDragEnd
 * are called from elsewhere. After a drag ends, LateUpdate waits for the scroll velocity to drop,
 * picks a target index from the content position and passes it to MoveCenterByIndex. That method
 * tweens localPosition with ScrollRect inertia off and movement clamped, then restores both and
 * raises onSnapEndHandler. curIdx holds the last snapped or repositioned index and decides whether
 * a short flick moves one item.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/GridSnapEx")]
public class UIGridSnapEx : UIGridEx
{
    /// <summary>
    /// Tween speed in local units per second; MoveCenterByIndex divides the travel distance by it.
    /// </summary>
    public float speed = 300;
    /// <summary>
    /// Fraction of one cell the content must sit off-center before a release that stays on curIdx
    /// steps to a neighbour; with 100-wide cells, 0.3 means 30 units.
    /// </summary>
    public float changeThreshold = 0.3f;
    /// <summary>
    /// Velocity magnitude below which inertia counts as finished and snapping begins.
    /// </summary>
    public float startSnapSpeed = 10;
    public int padding;

    private bool breakStopAnim = false;
    private bool ineriaStart = false;
    private bool snapRunning = false;
    /// <summary>
    /// Movement type saved at the first of a chain of snaps; snapRunning keeps later snaps from
    /// overwriting it with Clamped.
    /// </summary>
    private ScrollRect.MovementType snapPrevMovementType;

    [HideInInspector]
    public int curIdx;
    [HideInInspector]
    public System.Action onSnapEndHandler;
    [ContextMenu("Execute")]

    public override void Reposition()
    {
        // After the base layout, the content size grows by padding along the layout axis only, and
        // curIdx is then recomputed from the current position.
        base.Reposition();

        var sizeDelta = GetComponent<RectTransform>().sizeDelta;
        if (arrangement == Arrangement.Horizontal)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x + padding, sizeDelta.y);
        }
        else
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + padding);
        }

        curIdx = GetIndexByCenter();
    }

    public int GetIndexByCenter()
    {

        var rootRt = GetComponent<RectTransform>();
        var count = controller.mListItems.Count;

        // Maps the content offset onto the item range through the pivot. Example: 5 cells of 100
        // with pivot.x 0.5 give a range of -250..250, and x of -120 yields t 0.74 and index 3.
        // InverseLerp clamps t to 0..1, and Min keeps t of 1 at count-1. Horizontal negates x, so
        // moving the content left raises the index.
        if (arrangement == Arrangement.Horizontal)
        {
            var durationW = cellWidth * count;
            var minX = Mathf.Lerp(-durationW, 0, rootRt.pivot.x);
            var maxX = Mathf.Lerp(0, durationW, rootRt.pivot.x);
            var t = Mathf.InverseLerp(minX, maxX, -transform.localPosition.x);
            return Mathf.Min(Mathf.FloorToInt(count * t), count - 1);
        }
        else
        {
            var durationH = cellHeight * count;
            var minY = Mathf.Lerp(-durationH, 0, rootRt.pivot.y);
            var maxY = Mathf.Lerp(0, durationH, rootRt.pivot.y);
            var t = Mathf.InverseLerp(minY, maxY, transform.localPosition.y);
            return Mathf.Min(Mathf.FloorToInt(count * t), count - 1);
        }
    }

    public float GetDistByIndexCenter(int index)
    {
        // Positive when the content sits right of, or above, the position that centers index.
        var center = GetCenterPosByIndex(index);
        if (arrangement == Arrangement.Horizontal)
        {
            return transform.localPosition.x - center.x;
        }
        else
        {
            return transform.localPosition.y - center.y;
        }
    }

    public void OnDragEnd()
    {
        ineriaStart = true;
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        if (ineriaStart)
        {
            // Snapping waits until inertia has slowed; OnDrag clears ineriaStart, so a new drag
            // cancels the wait.
            if (GetScrollRect().velocity.magnitude < startSnapSpeed)
            {
                ineriaStart = false;
                var snapIdxByCenter = GetIndexByCenter();
                if (snapIdxByCenter == curIdx)
                {
                    var count = controller.mListItems.Count;
                    var dist = GetDistByIndexCenter(snapIdxByCenter);
                    // If the release stayed on the same item but moved far enough, step one item
                    // in the drag direction, bounded to 0..count-1. The vertical signs are flipped
                    // because GetCenterPosByIndex offsets y the opposite way.
                    if (Mathf.Abs(dist) > (arrangement == Arrangement.Horizontal ? cellWidth : cellHeight) * changeThreshold)
                    {
                        if (arrangement == Arrangement.Horizontal)
                        {
                            if (dist > 0 && snapIdxByCenter > 0)
                            {
                                snapIdxByCenter--;
                            }
                            else if (dist < 0 && snapIdxByCenter < count - 1)
                            {
                                snapIdxByCenter++;
                            }
                        }
                        else
                        {
                            if (dist > 0 && snapIdxByCenter < count - 1)
                            {
                                snapIdxByCenter++;
                            }
                            else if (dist < 0 && snapIdxByCenter > 0)
                            {
                                snapIdxByCenter--;
                            }
                        }
                    }
                }
                MoveCenterByIndex(snapIdxByCenter);
            }
        }
    }

    public void OnDrag()
    {
        breakStopAnim = true;
        ineriaStart = false;
    }

    private Vector3 GetCenterPosByIndex(int index)
    {
        var corner = new Vector3[4];
        GetScrollRect().GetComponent<RectTransform>().GetWorldCorners(corner);
        var count = controller.mListItems.Count;
        if (arrangement == Arrangement.Horizontal)
        {
            var center = (corner[0].x + corner[2].x) / 2;
            var scrollRectCenter = GetScrollRect().transform.InverseTransformPoint(new Vector3(center, 0, 0)).x;
            // Offset from the viewport center in the scroll rect's local space. With 5 items of
            // 100, index 0 gets +200 and index 4 gets -200, so the middle item lands at the
            // center.
            scrollRectCenter += -cellWidth * (index - (count - 1f) / 2);
            return new Vector3(scrollRectCenter, transform.localPosition.y, transform.localPosition.z);
        }
        else
        {
            var center = (corner[0].y + corner[2].y) / 2;
            var scrollRectCenter = GetScrollRect().transform.InverseTransformPoint(new Vector3(0, center, 0)).y;
            scrollRectCenter += cellHeight * (index - (count - 1f) / 2);
            return new Vector3(transform.localPosition.x, scrollRectCenter, transform.localPosition.z);
        }
    }

    public void MoveCenterByIndex(int index)
    {
        // Halts coroutines on this component before a new tween starts, so repeated calls retarget
        // instead of stacking.
        StopAllCoroutines();
        breakStopAnim = false;
        var dstPos = GetCenterPosByIndex(index);
        GetScrollRect().inertia = false;
        if (!snapRunning)
        {
            snapPrevMovementType = GetScrollRect().movementType;
            snapRunning = true;
        }
        var prevMovementType = snapPrevMovementType;
        GetScrollRect().movementType = ScrollRect.MovementType.Clamped;
        // Example: 200 units at speed 300 gives about 0.77 s; the added 0.1 s keeps a
        // zero-distance snap from having zero duration.
        var duration = Vector3.Distance(transform.localPosition, dstPos) / speed + 0.1f;
        // The stop predicate returns breakStopAnim, which OnDrag sets. The completion callback
        // restores inertia and the saved movement type, then commits index as curIdx.
        Util.RollUp(this, duration, transform.localPosition, dstPos, (Vector3 v) =>
        {
            transform.localPosition = v;
        }, () => breakStopAnim, Util.EasedInOutValue, () =>
        {
            GetScrollRect().inertia = true;
            GetScrollRect().movementType = prevMovementType;
            snapRunning = false;
            breakStopAnim = false;
            curIdx = index;
            this.onSnapEndHandler.CallIfNotNull();
        });
    }
}
