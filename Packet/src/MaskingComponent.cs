/*
 * Resizes this rect to the part of the canvas lying in one of eight directions around its parent
 * rect. The index runs clockwise from above: 0 above, 1 top-right, 2 right, 3 bottom-right, 4
 * below, 5 bottom-left, 6 left, 7 top-left. LateUpdate recomputes the size only when the parent's
 * local position or size changes.
 */
using UnityEngine;

public class MaskingComponent : MonoBehaviour
{
    [SerializeField]
    private int _index;

    RectTransform canvasRectTransform;
    Vector3 lastParentLocalPosition;
    Vector2 lastParentLocalSize;

    void Awake()
    {
        canvasRectTransform = GetComponentInParent<Canvas>().transform as RectTransform;
        lastParentLocalPosition = Vector3.zero;
        lastParentLocalSize = Vector2.zero;
    }

    void LateUpdate()
    {
        var parentLocalPos = (transform.parent as RectTransform).localPosition;
        var parentSize = (transform.parent as RectTransform).sizeDelta;

        // Both caches start at zero, so a parent at the origin with zero size is not laid out
        // until it moves or resizes.
        if (lastParentLocalPosition != parentLocalPos || lastParentLocalSize != parentSize)
        {
            // These defaults are used only when _index is outside 0 to 7.
            var width = 100f;
            var height = 100f;

            switch (_index)
            {
                case 0:
                    width = parentSize.x;
                    // Distance from the parent's top edge to the canvas top, treating the parent's
                    // local position as an offset from the canvas centre. For example, canvas
                    // height 1920, parent y 200 and height 400 give 960-200-200 = 560.
                    height = canvasRectTransform.sizeDelta.y/2f - parentLocalPos.y - parentSize.y/2f;
                    break;
                case 1:
                    width = canvasRectTransform.sizeDelta.x/2f - parentLocalPos.x - parentSize.x/2f;
                    height = canvasRectTransform.sizeDelta.y/2f - parentLocalPos.y - parentSize.y/2f;
                    break;
                case 2:
                    width = canvasRectTransform.sizeDelta.x/2f - parentLocalPos.x - parentSize.x/2f;
                    height = parentSize.y;
                    break;
                case 3:
                    width = canvasRectTransform.sizeDelta.x/2f - parentLocalPos.x - parentSize.x/2f;
                    height = canvasRectTransform.sizeDelta.y/2f + parentLocalPos.y - parentSize.y/2f;
                    break;
                case 4:
                    width = parentSize.x;
                    height = canvasRectTransform.sizeDelta.y/2f + parentLocalPos.y - parentSize.y/2f;
                    break;
                case 5:
                    width = canvasRectTransform.sizeDelta.x/2f + parentLocalPos.x - parentSize.x/2f;
                    height = canvasRectTransform.sizeDelta.y/2f + parentLocalPos.y - parentSize.y/2f;
                    break;
                case 6:
                    width = canvasRectTransform.sizeDelta.x/2f + parentLocalPos.x - parentSize.x/2f;
                    height = parentSize.y;
                    break;
                case 7:
                    width = canvasRectTransform.sizeDelta.x/2f + parentLocalPos.x - parentSize.x/2f;
                    height = canvasRectTransform.sizeDelta.y/2f - parentLocalPos.y - parentSize.y/2f;
                    break;
            }

            (transform as RectTransform).sizeDelta = new Vector2(Mathf.Max(width, 0f), Mathf.Max(height, 0f));

            lastParentLocalPosition = parentLocalPos;
            lastParentLocalSize = parentSize;
        }
    }
}
