// its name is part of the layer shader name ("Lia/P" + blendMode)
public enum LiaLayerBlendMode
{
	/// <summary>
	/// Renaming a member changes which layer shader gets looked up.
	/// </summary>
	Normal,
	InverseMask,
}
