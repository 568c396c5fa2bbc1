/// <summary>
/// Wraps an item's drop map, which is read through DropInfosDetailPrototype.GetDropStages.
/// </summary>
public class DropInfosPrototype
{
	public DropInfosDetailPrototype dropInfos;
}
