/*
 * Animation data: walk speed settings by walking animation name, and animation names by gender and
 * category to pick from at random.
 */
using System.Collections.Generic;

public class CAnimDefinition
{
	public class WalkSpeedPrototype
	{
		public float loop;
		public float stop;
		public float fsDistOffset;
		public float camAniSpeed;
	}

	public Dictionary<string, WalkSpeedPrototype> walkSpeed;	// by walking animation name
	public Dictionary<Gender, Dictionary<string, List<string>>> anims;	// gender -> category (stand ...) -> animation names

	public string GetRandomAnimName(Gender gender, string category)
	{
		// Both lookups use the dictionary indexer, so an unknown gender or category throws
		// KeyNotFoundException.
		return anims[gender][category].GetRandom();
	}

	public string GetRandomStandAnimName(Gender gender)
	{
		return GetRandomAnimName(gender, "stand");
	}
}
