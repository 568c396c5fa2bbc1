using UnityEngine;
using UnityEngine.UI;

// What a ListItemController needs from the grid it lays rows out in.
public interface IListView
{
	/// <summary>
	/// Same name and type as Component.gameObject, so a MonoBehaviour meets it without extra code.
	/// </summary>
	GameObject gameObject { get; }
	Transform cachedTransform { get; }
	ListItemSource GetListItemSource();
	ListItemContext GetListItemTemplate();
	ScrollRect GetScrollRect();
	float GetViewMarginY();
}
