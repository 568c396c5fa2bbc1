/*
 * Extends NGUI's UILabel with two serialized width settings, a minimum label width and a width
 * limit for overflow resizing, exposed through properties.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu ("NGUI/UI/NGUI Label Ex")]
public class UILabelEx : UILabel {
    [HideInInspector]
    [SerializeField]
    int mLabelMinWidth = 0;

    [HideInInspector]
    [SerializeField]
    int mOverflowFreeResizeWidthLimit = 1000000;

    public int overflowFreeResizeWidthLimit {
        get {
            return mOverflowFreeResizeWidthLimit;
        }
        set {
            // Both setters flag the label for reprocessing only when the value actually changes.
            if (mOverflowFreeResizeWidthLimit != value) {
                mOverflowFreeResizeWidthLimit = value;
                shouldBeProcessed = true;
            }
        }
    }

    public int labelMinWidth {
        get {
            return mLabelMinWidth;
        }
        set {
            if (mLabelMinWidth != value){
                mLabelMinWidth = value;
                shouldBeProcessed = true;
            }
            
        }
    }
}
