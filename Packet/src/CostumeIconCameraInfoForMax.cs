/*
 * Holds camera settings for a costume icon; data saved under the old name "camFOV" still loads
 * into camFov.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CostumeIconCameraInfoForMax : CustomCostumeIconInfoSetter {

	[FormerlySerializedAs("camFOV")]
  public float camFov;
  public Vector3 camPos;
  public Vector3 camRAngle;

}
