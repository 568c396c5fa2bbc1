/*
 * Avatar UI directings by key, as contest schedules name them.
 */
using System.Collections.Generic;

public class CAvatarUiDirecting
{
	public Dictionary<string, AvatarUiDirectingPrototype> directing;
}
