// Stand-in for the Unity engine: Font, a named placeholder asset.
namespace UnityEngine
{
	public class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}

		public bool dynamic { get { return true; } }
		public int fontSize { get { return 0; } }
		public Material material { get; set; }
	}
}
