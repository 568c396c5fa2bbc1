using System;
using System.Collections.Generic;
using UnityEngine;

// The data of a list: one object per row. It sits beside its grid (an IGrid on the same GameObject),
// tells the grid about every change, and fills the contexts the grid spawns through Binder.
public class ListItemSource : MonoBehaviour
{
	// (index, context to fill, data object at index)
	public Action<int, ListItemContext, object> Binder;

	private List<object> items = new List<object>();

	/// <summary>
	/// Looked up on each access. With no IGrid beside it, changes are only stored.
	/// </summary>
	private IGrid Grid
	{
		get { return GetComponent<IGrid>(); }
	}

	public int Count
	{
		get { return this.items.Count; }
	}

	public object this[int index]
	{
		get
		{
			return this.items[index];
		}
		set
		{
			// Store before notifying, since the grid refills the row from items.
			this.items[index] = value;
			var grid = this.Grid;
			if (grid != null)
			{
				grid.OnListModify(index);
			}
		}
	}

	public void FillContext(int index, ListItemContext context)
	{
		if (this.Binder != null)
		{
			this.Binder(index, context, this.items[index]);
		}
	}

	public void Add(object item)
	{
		this.items.Add(item);
		var grid = this.Grid;
		if (grid != null)
		{
			grid.OnListAdd();
		}
	}

	public void AddRange<T>(IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			Add(item);
		}
	}

	public void Insert(int index, object item)
	{
		this.items.Insert(index, item);
		var grid = this.Grid;
		if (grid != null)
		{
			grid.OnListInsert(index);
		}
	}

	public void InsertRange<T>(int index, IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			// index++ keeps the order: inserting [a, b] at 2 puts a at 2 and b at 3.
			Insert(index++, item);
		}
	}

	public void RemoveAt(int index)
	{
		this.items.RemoveAt(index);
		var grid = this.Grid;
		if (grid != null)
		{
			grid.OnListRemoveAt(index);
		}
	}

	public bool Remove(object item)
	{
		// Only the first equal item is removed. A missing item leaves the grid untouched.
		int index = this.items.IndexOf(item);
		if (index < 0)
		{
			return false;
		}
		RemoveAt(index);
		return true;
	}

	public void Clear()
	{
		this.items.Clear();
		var grid = this.Grid;
		if (grid != null)
		{
			grid.OnListClear();
		}
	}
}
