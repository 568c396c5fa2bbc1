/*
 * Collection groups for each gender, and collection sets by key.
 */
using System.Collections.Generic;

public class CCollectionDefinition
{
	public class GroupPrototype
	{
		public string stKey;	// key of Def.collectionST
	}

	public Dictionary<string, GroupPrototype> groups_w;
	public Dictionary<string, GroupPrototype> groups_m;
	public Dictionary<string, CollectionSetPrototype> setList;

	public GroupPrototype GetGroupPrototype(string groupId, Gender gender)
	{
		// Any gender but w reads the m groups; a missing id throws.
		return (gender == Gender.w) ? groups_w[groupId] : groups_m[groupId];
	}
}
