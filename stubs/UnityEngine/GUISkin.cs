// Stand-in for the Unity engine: GUISkin, the set of IMGUI styles.
namespace UnityEngine
{
	public class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
		public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
		public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
		public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
		public Font font { get; set; }

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			// A missing name gives a new blank style here with no message, while Unity logs a
			// warning and returns its error style.
			return s ?? new GUIStyle { name = styleName ?? "" };
		}

		public GUIStyle FindStyle(string styleName)
		{
			GUIStyle[] all = { box, button, toggle, label, textField, textArea, window, horizontalSlider, horizontalSliderThumb, scrollView };
			foreach (GUIStyle s in all)
			{
				if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return s;
				}
			}
			return null;
		}
	}
}
