/*
 * Gives access to a layered avatar and its background object.
 */
using UnityEngine;

public interface IAvatarProvider
{
	LayeredAvatar Avatar { get; }
	GameObject Bg { get; }
}
