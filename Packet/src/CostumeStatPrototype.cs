/// <summary>
/// One stat of a costume: its kind and its integer value.
/// </summary>
public class CostumeStatPrototype
{
	public CostumeStatType stat;
	public int val;
}
