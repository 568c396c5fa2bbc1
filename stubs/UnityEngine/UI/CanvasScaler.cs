// Stand-in for Unity UI (com.unity.ugui): CanvasScaler, only fetched by the UI root.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
	}
}
