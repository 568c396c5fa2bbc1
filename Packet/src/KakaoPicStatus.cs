/// <summary>
/// Who may see the Kakao picture; GameSettings saves it as its int.
/// </summary>
public enum KakaoPicStatus
{
	NONE,
	OFF,
	FRIEND,
}
