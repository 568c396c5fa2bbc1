// Stand-in for the Unity engine: GUIStyle and GUIStyleState, IMGUI styles; values are stored.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
			{
				return;
			}
			// Only these fields and the normal and onNormal states are copied; Unity's copy
			// constructor also copies hover, active, focused and the other settings.
			name = other.name;
			alignment = other.alignment;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			font = other.font;
			normal.textColor = other.normal.textColor;
			normal.background = other.normal.background;
			onNormal.textColor = other.onNormal.textColor;
			onNormal.background = other.onNormal.background;
		}

		public static GUIStyle none { get { return new GUIStyle(); } }

		public string name { get; set; } = "";
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public Font font { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public GUIStyleState normal { get; } = new GUIStyleState();
		public GUIStyleState onNormal { get; } = new GUIStyleState();
		public GUIStyleState hover { get; } = new GUIStyleState();
		public GUIStyleState active { get; } = new GUIStyleState();
		public GUIStyleState focused { get; } = new GUIStyleState();

		// Unity looks a style up in the current skin by name.
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}
	}
}
