// Stand-in for Unity UI (com.unity.ugui): EventSystem, holding the selected object; no input is read.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		GameObject m_CurrentSelected;

		// The last enabled one; one is made on first use when the scene holds none.
		public static EventSystem current
		{
			get
			{
				s_Systems.RemoveAll(s => s == null);
				if (s_Systems.Count == 0)
				{
					EventSystem es = new GameObject("EventSystem").AddComponent<EventSystem>();
					if (!s_Systems.Contains(es))
						s_Systems.Add(es);
				}
				return s_Systems[s_Systems.Count - 1];
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			m_CurrentSelected = selected;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_Systems.Contains(this))
				s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}
	}
}
