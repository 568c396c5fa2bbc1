// Stand-in for Unity UI (com.unity.ugui): Button; a click (from a host) invokes onClick when active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any eventData.button clicks here; Unity's Button reacts to the left button only.
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}
}
