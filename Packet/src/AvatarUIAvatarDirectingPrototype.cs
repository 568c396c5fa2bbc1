using System.Collections.Generic;
using UnityEngine;

public class AvatarUIAvatarDirectingPrototype
{
	public string ani;		// key of npcAnis
	public bool blockEye;	// keep the eyes on the camera
	public List<float> pos;
	public List<float> rot;

	/// <summary>
	/// pos and rot need at least three entries; only the first three are read.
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
