using UnityEngine;

// One row/cell view of a list; a ListItemSource's Binder fills it with its data object.
public class ListItemContext : MonoBehaviour
{
	/// <summary>
	/// Empty and virtual, so overrides need not call base.
	/// </summary>
	protected virtual void Awake()
	{
	}

	// frees what the view holds (textures, loaders); subclasses call it from OnDestroy
	public virtual void Dispose()
	{
	}
}
