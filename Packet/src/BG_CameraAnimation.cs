using UnityEngine;

// marks a background whose animation moves the camera: the test panel parents such a background to the main camera
public class BG_CameraAnimation : MonoBehaviour
{
}
