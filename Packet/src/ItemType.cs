/// <summary>
/// Declares no members, so default(ItemType) is zero.
/// </summary>
public enum ItemType
{
}
