// Stand-in for the Unity engine: TouchScreenKeyboard; no on-screen keyboard, the text is stored.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public enum Status
		{
			Visible = 0,
			Done = 1,
			Canceled = 2,
			LostFocus = 3,
		}

		public TouchScreenKeyboard(string text)
		{
			this.text = text;
		}

		public static bool isSupported { get { return false; } }
		public static bool hideInput { get; set; }
		public static bool visible { get { return false; } }

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get { return status == Status.Done; } }
		public bool wasCanceled { get { return status == Status.Canceled; } }
		/// <summary>
		/// Starts Done, unlike Unity, where status is Visible until the user closes it.
		/// </summary>
		public Status status { get; internal set; } = Status.Done;

		public static TouchScreenKeyboard Open(string text)
		{
			return new TouchScreenKeyboard(text);
		}
	}
}
