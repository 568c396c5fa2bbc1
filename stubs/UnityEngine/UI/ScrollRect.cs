// Stand-in for Unity UI (com.unity.ugui): ScrollRect; holds its settings and scroll position, nothing moves by itself.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType
		{
			Unrestricted = 0,
			Elastic = 1,
			Clamped = 2
		}

		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		Vector2 m_NormalizedPosition;

		public RectTransform content { get; set; }

		public MovementType movementType { get; set; } = MovementType.Elastic;

		public bool inertia { get; set; } = true;

		public Vector2 velocity { get; set; }

		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				if (m_NormalizedPosition == value)
					return;
				// The value is only stored and reported, unlike Unity, where setting it moves the
				// content.
				m_NormalizedPosition = value;
				onValueChanged.Invoke(value);
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}

		public virtual void StopMovement()
		{
			velocity = Vector2.zero;
		}
	}
}
