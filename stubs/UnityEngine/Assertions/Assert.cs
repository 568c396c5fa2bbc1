// Stand-in for the Unity engine: UnityEngine.Assertions (the game only names the namespace).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
