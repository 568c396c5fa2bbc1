/*
 * Camera placement for an avatar UI directing: position and rotation, plus an optional turn
 * animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarUICamDirectingPrototype
{
	public enum AniType
	{
		none,
		rotY,	// turn around the avatars
	}

	public AniType aniType;
	public List<float> pos;
	public List<float> rot;

	/// <summary>
	/// pos and rot need at least three entries, read as x, y, z.
	/// </summary>
	public Vector3 GetPos()
	{
		return new Vector3(pos[0], pos[1], pos[2]);
	}

	public Vector3 GetRot()
	{
		return new Vector3(rot[0], rot[1], rot[2]);
	}
}
