/*
 * A collection set is complete when every id in costumeIds is owned, counted per group and gender.
 */
using System.Collections.Generic;

public class CollectionSetPrototype
{
	public string groupId;
	public Gender gender;
	public string bg;
	public List<string> costumeIds;
}
