// values of the shader's _ZTest (UnityEngine.Rendering.CompareFunction); Off compares Always
public enum ZTest
{
	/// <summary>
	/// Keep these equal to CompareFunction; the shader reads the raw number.
	/// </summary>
	Less = 2,
	Off = 8,
}
