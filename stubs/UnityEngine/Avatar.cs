// Stand-in for the Unity engine: Avatar, a humanoid rig placeholder asset.
namespace UnityEngine
{
	public class Avatar : Object
	{
		public bool isValid { get { return true; } }
		public bool isHuman { get { return true; } }
	}
}
