/*
 * Static UI utilities that destroy all children of a transform, replace a graphic's alpha and
 * parse an RRGGBB hex string into an opaque Color32.
 */
using UnityEngine;

public static class UIHelper
{
    public static void ClearChildren(Transform transform)
    {
        var ls = new System.Collections.Generic.List<Transform>();
        for (var i = 0; i < transform.childCount; i++)
        {
            ls.Add(transform.GetChild(i));
        }
        // Children are collected and detached before Destroy because Destroy is deferred to the
        // end of the frame, and the transform would otherwise still list them.
        transform.DetachChildren();
        for (var i = 0; i < ls.Count; i++)
        {
            GameObject.Destroy(ls[i].gameObject);
        }
    }

    public static void SetGraphicAlpha(UnityEngine.UI.Graphic image, float alpha)
    {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
    }

    public static Color32 GetColorFromHexString(string hex)
    {
        // Expects at least six hex digits with no leading '#'; shorter strings throw.
        var red = System.Convert.ToByte(hex.Substring(0, 2), 16);
        var green = System.Convert.ToByte(hex.Substring(2, 2), 16);
        var blue = System.Convert.ToByte(hex.Substring(4, 2), 16);
        var color = new Color32(red, green, blue, 255);
        return color;
    }
}
