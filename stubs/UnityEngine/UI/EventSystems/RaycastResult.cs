// Stand-in for Unity UI (com.unity.ugui): RaycastResult, what a raycaster hit.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
	}
}
