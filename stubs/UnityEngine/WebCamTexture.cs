// Stand-in for the Unity engine: WebCamTexture (+WebCamDevice); there are no cameras, play state is stored.
namespace UnityEngine
{
	public struct WebCamDevice
	{
		public string name { get; set; }
		public bool isFrontFacing { get; set; }
	}

	public class WebCamTexture : Texture
	{
		public WebCamTexture()
		{
		}

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
		{
			this.deviceName = deviceName;
			this.requestedWidth = requestedWidth;
			this.requestedHeight = requestedHeight;
			width = requestedWidth;
			height = requestedHeight;
		}

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName, requestedWidth, requestedHeight)
		{
		}

		public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }

		public string deviceName { get; set; }
		public int requestedWidth { get; set; }
		public int requestedHeight { get; set; }
		public bool isPlaying { get; private set; }
		public int videoRotationAngle { get { return 0; } }
		public bool videoVerticallyMirrored { get { return false; } }
		public bool didUpdateThisFrame { get { return false; } }

		public void Play()
		{
			isPlaying = true;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public Color32[] GetPixels32()
		{
			// Returns all-zero pixels, unlike Unity, which returns the camera's latest frame.
			return new Color32[width * height];
		}
	}
}
