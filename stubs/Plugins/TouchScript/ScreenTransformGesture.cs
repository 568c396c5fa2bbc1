// Stand-in for TouchScript: ScreenTransformGesture (placed in TouchScript.Gestures, as the caller imports); no touches arrive, so it never fires.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
	public class ScreenTransformGesture : MonoBehaviour
	{
		public event EventHandler<EventArgs> Transformed;

		public Vector3 DeltaPosition { get; private set; }
	}
}
