// a panel that shows avatars and can hide them
public interface IAvatarVisibleControllable
{
	/// <summary>
	/// true shows the panel's avatars again, false hides them.
	/// </summary>
	void SetAvatarVisible(bool isVisible);
}
