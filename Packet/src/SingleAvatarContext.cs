// an AvatarContext that shows one avatar at a time
public class SingleAvatarContext : AvatarContext
{
	public LayeredAvatar GetAvatar()
	{
		return GetAvatar(0);
	}

	// shows this avatar instead of the current one, reapplying it when its costumes changed
	public AsyncRequest<bool> SetAvatar(LayeredAvatar avatar)
	{
		// The avatar already shown returns at once and is neither removed nor added again.
		if (GetAvatar() == avatar)
		{
			return AsyncRequest<bool>.GetDirectReturn();
		}
		RemoveAvatarAll();
		return AddAvatar(avatar, false);
	}
}
