// Runs coroutines that belong to no panel, and holds the switches of the debug options menu.
public class GlobalSingleton : MonoSingleton<GlobalSingleton>
{
	/// <summary>
	/// Static, so the switches are shared process-wide and outlive scene loads.
	/// </summary>
	public static bool simulateAssetBundleInEditor = false;
	public static bool hasRim = true;
	public static bool hasAlphaTest = true;
	public static bool springBoneEnabled = true;
	public static bool useHDLia = true;
	public static bool useToonyRamp = false;
	public static bool debugAuthEnabled = false;
}
