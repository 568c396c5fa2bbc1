/// <summary>
/// One avatar UI directing: placements for the avatars and the camera.
/// </summary>
public class AvatarUiDirectingPrototype
{
	public AvatarUIAvatarDirectingPrototype[] avatarData;
	public AvatarUICamDirectingPrototype cam;
}
