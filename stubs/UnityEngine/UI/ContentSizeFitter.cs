// Stand-in for Unity UI (com.unity.ugui): ContentSizeFitter; no layout runs, so fitting does nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public virtual void SetLayoutHorizontal()
		{
		}
	}
}
