using System.Collections.Generic;

public class ColorDefinition
{
	public class ColorPrototype
	{
		public bool basic;						// every player owns it
		public List<string> simC;				// similar color codes, for taste catch conditions
		public Dictionary<DyeType, DyePalettePrototype> palettes;

		/// <summary>
		/// Never returns null: a dye type with no entry gets a new empty palette, which callers
		/// cannot tell apart from a real one.
		/// </summary>
		public DyePalettePrototype GetDyePaletteInfoByDyeType(DyeType dyeType)
		{
			DyePalettePrototype palette;
			return palettes.TryGetValue(dyeType, out palette) ? palette : new DyePalettePrototype();
		}
	}

	public Dictionary<string, ColorPrototype> colors;
}
