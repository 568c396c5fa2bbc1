// Stand-in for the Unity engine: UnityEngine.Rendering.ReflectionProbeUsage (a renderer setting; nothing is drawn).
namespace UnityEngine.Rendering
{
	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2,
		Simple = 3
	}
}
