// Stand-in for the Unity engine: RuntimeAnimatorController, an animator controller asset placeholder.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public virtual AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}
}
