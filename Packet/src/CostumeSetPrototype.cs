/*
 * A costume set: its costume ids, a showAni name, and a scale that defaults to 1.
 */
using System.Collections.Generic;

public class CostumeSetPrototype
{
	public List<string> costumeIds;
	public string showAni;
	public float scale = 1f;
}
