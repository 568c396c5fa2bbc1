// Stand-in for the Unity engine: AudioClip, a silent placeholder asset.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 2;
		public int frequency { get; set; } = 44100;
	}
}
