/*
 * Each list event is mirrored at once onto contextList and the pooled child objects. An insert
 * spawns a child from the template, fills it through the source and lays the cells out again. A
 * removal unspawns its child and lays the cells out again, and a modify only refills. The
 * contextList index, sibling index and source index stay in step.
 */
using System.Collections.Generic;
using UnityEngine;

// A plain grid for a short list: one context per row of its ListItemSource, maxPerLine cells per line.
public class UIGridN : MonoBehaviour, IGrid
{
	public ListItemContext listItemTemplate;
	public int maxPerLine = 2;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	private List<ListItemContext> contextList = new List<ListItemContext>();

	private ListItemSource Source
	{
		get { return GetComponent<ListItemSource>(); }
	}

	public void OnListClear()
	{
		for (int i = 0; i < this.contextList.Count; i++)
		{
			ObjectPool.Unspawn(this.contextList[i].gameObject);
		}
		this.contextList.Clear();
	}

	public void OnListAdd()
	{
		OnListInsert(this.contextList.Count);
	}

	public void OnListInsert(int index)
	{
		var context = ObjectPool.SpawnChild(transform, this.listItemTemplate.gameObject).GetComponent<ListItemContext>();
		// Keeps hierarchy order the same as list order.
		context.transform.SetSiblingIndex(index);
		this.contextList.Insert(index, context);
		this.Source.FillContext(index, context);
		Reposition();
	}

	public void OnListRemoveAt(int index)
	{
		ObjectPool.Unspawn(this.contextList[index].gameObject);
		this.contextList.RemoveAt(index);
		Reposition();
	}

	public void OnListModify(int index)
	{
		this.Source.FillContext(index, this.contextList[index]);
	}

	private void Reposition()
	{
		// A maxPerLine of 0 or less counts as 1, giving a single column; with 2, row 3 sits at
		// (cellWidth, -cellHeight).
		int perLine = Mathf.Max(1, this.maxPerLine);
		for (int i = 0; i < this.contextList.Count; i++)
		{
			this.contextList[i].transform.localPosition = new Vector3(this.cellWidth * (i % perLine), -this.cellHeight * (i / perLine), 0f);
		}
	}
}
