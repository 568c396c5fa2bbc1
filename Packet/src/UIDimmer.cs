using UnityEngine;
using UnityEngine.EventSystems;

// The dark layer under a modal panel; a tap on it goes to the top panel.
public class UIDimmer : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		var top = UI.GetTopPanelContext();
		// With no panel open, the tap does nothing.
		if (top != null)
		{
			top.OnClickDimmer();
		}
	}
}
