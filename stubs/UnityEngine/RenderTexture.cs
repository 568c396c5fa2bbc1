// Stand-in for the Unity engine: RenderTexture; a sized placeholder that nothing renders into.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		bool created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public int antiAliasing { get; set; } = 1;

		public bool Create()
		{
			created = true;
			return true;
		}

		public bool IsCreated()
		{
			return created;
		}

		public void Release()
		{
			created = false;
		}

		public void DiscardContents()
		{
		}

		public static RenderTexture GetTemporary(int width, int height)
		{
			return GetTemporary(width, height, 0, RenderTextureFormat.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
		}

		/// <summary>
		/// Each call makes a new texture, where Unity hands back pooled ones; ReleaseTemporary only
		/// clears its created flag.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			rt.Create();
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null)
			{
				temp.Release();
			}
		}
	}
}
