// Stand-in for the Unity engine: Texture, the base of textures; size and sampling settings are stored.
namespace UnityEngine
{
	public class Texture : Object
	{
		int m_Width;
		int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public float mipMapBias { get; set; }
		public int anisoLevel { get; set; } = 1;

		public Vector2 texelSize
		{
			get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); }
		}
	}
}
