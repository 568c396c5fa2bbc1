// Stand-in for the Unity engine: Canvas (+RenderMode); settings are stored, nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2,
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool pixelPerfect { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;

		public bool isRootCanvas
		{
			get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
		}

		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				Transform t = transform.parent;
				while (t != null)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null)
					{
						root = c;
					}
					t = t.parent;
				}
				return root;
			}
		}

		/// <summary>
		/// Empty here; in Unity this makes every canvas rebuild its layout and geometry right away.
		/// </summary>
		public static void ForceUpdateCanvases()
		{
		}
	}
}
