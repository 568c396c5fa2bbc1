using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CostumeIconPoseAndCameraInfo : CustomCostumeIconInfoSetter {

  public Dictionary<string, Vector3> boneRotationMap = new Dictionary<string, Vector3>();
	/// <summary>
	/// Data saved under camFOV and camrAngle still loads into the renamed fields.
	/// </summary>
	[FormerlySerializedAs("camFOV")]
  public float camFov;

  // rotated angle of camera (not the camera it self)
	[FormerlySerializedAs("camrAngle")]
  public Vector3 camRAngle;

}
