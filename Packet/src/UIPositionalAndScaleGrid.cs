/*
 * A variant of UIPositionalGrid that places each item at a preset position and also applies a
 * preset scale. In play mode it works on the spawned item contexts, and in the editor on the
 * active children.
 */
using System.Collections.Generic;
using UnityEngine;

class UIPositionalAndScaleGrid : UIPositionalGrid
{
    [SerializeField]
    public List<Vector2> scales;

    protected override void ResetPosition(bool forceAlign = false)
    {
        var ls = contextList;
        for (int i = 0, imax = ls.Count; i < imax; i++)
        {
            // Index i wraps modulo the position count, so with 3 positions the fourth item reuses
            // positions[0]. scales is indexed with the same wrapped value and needs at least as
            // many entries as positions.
            var pos = positions[i % positions.Count];
            var scale = scales[i % positions.Count];
            ls[i].transform.localPosition = pos;
            ls[i].transform.localScale = scale;
        }
    }

    protected override void ResetPositionInEditor()
    {
        var ls = new List<Transform>();
        var trans = transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform t = trans.GetChild(i);
            // Inactive children are skipped so they don't take a slot.
            if (t && NGUITools.GetActive(t.gameObject)) ls.Add(t);
        }
        for (int i = 0, imax = ls.Count; i < imax; i++)
        {
            var t = ls[i];
            var pos = positions[i % positions.Count];
            var scale = scales[i % positions.Count];
            t.localPosition = pos;
            t.localScale = scale;
        }
    }
}
