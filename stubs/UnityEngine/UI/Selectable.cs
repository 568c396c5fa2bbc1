// Stand-in for Unity UI (com.unity.ugui): Selectable, the base of the controls; holds interactable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			return interactable;
		}

		public virtual void Select()
		{
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
