/*
 * Lays out list items at fixed preset positions instead of computed rows. A ListItemSource on the
 * same GameObject drives it through IGrid callbacks. An add spawns a pooled copy of the template
 * for the source to fill, and a removal returns the item to the pool. Changes to the count set
 * repositionNow, so Update reapplies positions once. Positions repeat cyclically when there are
 * more items than entries.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Notifications that a list sends to its grid when its contents change.
/// </summary>
interface IGrid
{
    void OnListClear();
    void OnListAdd();
    void OnListInsert(int index);
    void OnListRemoveAt(int index);
    void OnListModify(int index);
}

class UIPositionalGrid : MonoBehaviour, IGrid
{
    public bool repositionNow;
    [SerializeField]
    public ListItemContext listItemTemplate;
    [SerializeField]
    public List<Vector2> positions;
    protected ListItemSource listItemSource;

    protected List<ListItemContext> contextList = new List<ListItemContext>();

    protected virtual void Awake()
    {
        // Clears children placed in the scene so that only items spawned through the callbacks
        // remain.
        UIHelper.ClearChildren(transform);
        BindItemSource();
    }

    public void BindItemSource()
    {
        listItemSource = GetComponent<ListItemSource>();
    }

    public virtual void OnListClear()
    {
        for (int i = 0, imax = contextList.Count; i < imax; i++)
        {
            ObjectPool.Unspawn(contextList[i].gameObject);
        }
        contextList.Clear();
    }

    public void OnListAdd()
    {
        var go = ObjectPool.SpawnChild(transform, listItemTemplate.gameObject).GetComponent<ListItemContext>();
        contextList.Add(go);
        // The new context is filled with its own index, the last in the list.
        listItemSource.FillContext(contextList.Count - 1, go);
        repositionNow = true;
    }

    public virtual void OnListInsert(int index)
    {
    }

    public virtual void OnListRemoveAt(int index)
    {
        ObjectPool.Unspawn(contextList[index].gameObject);
        contextList.RemoveAt(index);
        repositionNow = true;
    }

    public void OnListModify(int index)
    {
        // Refills the existing context in place; the layout is not touched.
        listItemSource.FillContext(index, contextList[index]);
    }

    protected virtual void ResetPosition(bool forceAlign = false)
    {
        var ls = contextList;
        for (int i = 0, imax = ls.Count; i < imax; i++)
        {
            // With 4 positions, item 5 reuses positions[0].
            var pos = positions[i % positions.Count];
            ls[i].transform.localPosition = pos;
        }
    }
    protected virtual void ResetPositionInEditor()
    {
        var ls = new List<Transform>();
        var trans = transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform t = trans.GetChild(i);
            if (t && NGUITools.GetActive(t.gameObject)) ls.Add(t);
        }
        for (int i = 0, imax = ls.Count; i < imax; i++)
        {
            var t = ls[i];
            var pos = positions[i % positions.Count];
            t.localPosition = pos;
        }
    }

    public void Update()
    {
        if (repositionNow)
        {
            // The flag is cleared after Reposition, so a burst of adds or removals in one frame
            // costs one layout.
            Reposition();
            repositionNow = false;
        }
    }

    [ContextMenu("Execute")]
    public void Reposition()
    {
        // Outside play mode no contexts are spawned, so the editor path lays out the active
        // children directly.
        if (!Application.isPlaying)
        {
            ResetPositionInEditor();
            return;
        }
        ResetPosition(false);
    }
}
