/// <summary>
/// The avatar parts named here: body, face and skin.
/// </summary>
public enum PartType
{
	Body,
	Face,
	Skin,
}
