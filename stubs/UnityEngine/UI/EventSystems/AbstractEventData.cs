// Stand-in for Unity UI (com.unity.ugui): AbstractEventData, event data that can be marked used.
namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual bool used
		{
			get { return m_Used; }
		}

		public virtual void Use()
		{
			m_Used = true;
		}

		public virtual void Reset()
		{
			m_Used = false;
		}
	}
}
