/*
 * A base component whose virtual NotifyAvatarChange does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour {
	public virtual void NotifyAvatarChange(){

	}
}
