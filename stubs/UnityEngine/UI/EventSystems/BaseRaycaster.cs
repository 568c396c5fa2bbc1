// Stand-in for Unity UI (com.unity.ugui): BaseRaycaster; the UI enables and disables them, nothing is hit-tested.
namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
	}
}
