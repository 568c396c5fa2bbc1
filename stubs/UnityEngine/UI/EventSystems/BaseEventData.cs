// Stand-in for Unity UI (com.unity.ugui): BaseEventData, event data bound to an EventSystem.
namespace UnityEngine.EventSystems
{
	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public EventSystem eventSystem
		{
			get { return m_EventSystem; }
		}
	}
}
