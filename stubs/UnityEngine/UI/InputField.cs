// Stand-in for Unity UI (com.unity.ugui): InputField; holds the text (cut to characterLimit), a change fires onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public class SubmitEvent : UnityEvent<string>
		{
		}

		string m_Text = "";
		int m_CharacterLimit;

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
					v = v.Substring(0, m_CharacterLimit);
				if (m_Text == v)
					return;
				m_Text = v;
				onValueChanged.Invoke(m_Text);
			}
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Mathf.Max(0, value);
				if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
					text = m_Text.Substring(0, m_CharacterLimit);
			}
		}

		// Would open the on-screen keyboard; there is none.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
		}
	}
}
