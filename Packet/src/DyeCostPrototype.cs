using System.Collections.Generic;

/// <summary>
/// Dye price per costume grade, so grade 3 reads costs[2].
/// </summary>
public class DyeCostPrototype
{
	public List<int> costs;		// by grade - 1
}
