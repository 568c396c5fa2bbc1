/// <summary>
/// One dye palette entry. p is the name handed to LiaPaletteManager.
/// </summary>
public class DyePalettePrototype
{
	public string p;		// palette name
	public int l;
	public bool isValid;	// the palette can be offered for dyeing
}
