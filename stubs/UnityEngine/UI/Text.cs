// Stand-in for Unity UI (com.unity.ugui): Text, a label; holds the string and its font settings, draws nothing.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font { get; set; }

		public int fontSize { get; set; } = 14;

		public FontStyle fontStyle { get; set; } = FontStyle.Normal;

		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

		public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
	}
}
