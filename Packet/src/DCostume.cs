// the costume record as read by CReward
public class DCostume
{
	public Gender gender;

	/// <summary>
	/// A null costume converts to null; only gender is carried over.
	/// </summary>
	public static implicit operator DCostume(CostumePrototype costume)
	{
		return costume == null ? null : new DCostume { gender = costume.gender };
	}
}
