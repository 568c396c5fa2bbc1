// Stand-in for the Unity engine: Camera (+CameraClearFlags); settings are stored, screen/world conversion is plain projection math, nothing renders.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public class Camera : Behaviour
	{
		// The first enabled camera on an active GameObject of the scene.
		public static Camera main
		{
			// This stub returns the first enabled camera whatever its tag, unlike Unity, which
			// returns the first enabled camera tagged MainCamera.
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.isActiveAndEnabled)
					{
						return c;
					}
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public bool allowHDR { get; set; }
		public bool allowMSAA { get; set; }
		public bool useOcclusionCulling { get; set; } = true;

		public int pixelWidth
		{
			get { return (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); }
		}

		public int pixelHeight
		{
			get { return (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public float aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		/// <summary>
		/// Empty here; in Unity this renders the camera's view into its target at the moment of the
		/// call.
		/// </summary>
		public void Render()
		{
		}

		// Half-size of the view at the given distance in front of the camera.
		Vector2 HalfExtents(float distance)
		{
			float halfH = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfH * aspect, halfH);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			float nx = pr.width > 0f ? (position.x - pr.x) / pr.width * 2f - 1f : 0f;
			float ny = pr.height > 0f ? (position.y - pr.y) / pr.height * 2f - 1f : 0f;
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3(nx * half.x, ny * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			float nx = half.x != 0f ? local.x / half.x : 0f;
			float ny = half.y != 0f ? local.y / half.y : 0f;
			Rect pr = pixelRect;
			return new Vector3(pr.x + (nx + 1f) * 0.5f * pr.width, pr.y + (ny + 1f) * 0.5f * pr.height, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.width > 0f ? (position.x - pr.x) / pr.width : 0f, pr.height > 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			return ScreenToViewportPoint(WorldToScreenPoint(position));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(ViewportToScreenPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(p, transform.rotation * Vector3.forward);
			}
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
			// The ray starts at the camera's position here, unlike Unity, whose ray starts on the
			// near clip plane.
			return new Ray(transform.position, far - transform.position);
		}
	}
}
