/// <summary>
/// Keeps only the owner, gender and index of a Pictorial.
/// </summary>
public class PictorialBaseInfo
{
	public string accountId;
	public Gender gender;
	public int index;

	public PictorialBaseInfo(Pictorial pictorial)
	{
		accountId = pictorial.accountId;
		gender = pictorial.gender;
		index = pictorial.index;
	}
}
