// Stand-in for the Unity engine: UnityEngine.RectTransform (UI placement; plain stored values, rect from sizeDelta and pivot).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		// Plain: the anchored position is the local position's x and y.
		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Vector2 offsetMin
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
			}
			set
			{
				Vector2 max = offsetMax;
				SetOffsets(value, max);
			}
		}

		public Vector2 offsetMax
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
			}
			set
			{
				Vector2 min = offsetMin;
				SetOffsets(min, value);
			}
		}

		void SetOffsets(Vector2 min, Vector2 max)
		{
			m_SizeDelta = new Vector2(max.x - min.x, max.y - min.y);
			anchoredPosition = new Vector2(min.x + m_SizeDelta.x * m_Pivot.x, min.y + m_SizeDelta.y * m_Pivot.y);
		}

		/// <summary>
		/// Anchors are ignored: the size is sizeDelta alone, where Unity adds the parent's size
		/// times the anchor spread.
		/// </summary>
		public Rect rect
		{
			get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
		}

		/// <summary>
		/// Stores size straight into sizeDelta; Unity subtracts the parent's anchor spread, so the
		/// two agree only when the axis's anchors coincide.
		/// </summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if (axis == Axis.Horizontal)
				m_SizeDelta = new Vector2(size, m_SizeDelta.y);
			else
				m_SizeDelta = new Vector2(m_SizeDelta.x, size);
		}

		/// <summary>
		/// The anchors on the axis stay as they are, where Unity moves them to the chosen parent
		/// edge.
		/// </summary>
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			Axis axis = edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical;
			SetSizeWithCurrentAnchors(axis, size);
			Vector2 a = anchoredPosition;
			float p = axis == Axis.Horizontal ? m_Pivot.x : m_Pivot.y;
			float v = edge == Edge.Left || edge == Edge.Bottom ? inset + size * p : -inset - size * (1f - p);
			if (axis == Axis.Horizontal)
				anchoredPosition = new Vector2(v, a.y);
			else
				anchoredPosition = new Vector2(a.x, v);
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
			fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
			fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
			fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		internal void CopyRect(RectTransform src)
		{
			m_AnchorMin = src.m_AnchorMin;
			m_AnchorMax = src.m_AnchorMax;
			m_SizeDelta = src.m_SizeDelta;
			m_Pivot = src.m_Pivot;
		}

		public void ForceUpdateRectTransforms()
		{
		}
	}
}
