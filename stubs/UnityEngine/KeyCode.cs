// Stand-in for the Unity engine: KeyCode, the keys the game asks about (Unity's values).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Minus = 45,
		Equals = 61,
	}
}
