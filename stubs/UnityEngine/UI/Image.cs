// Stand-in for Unity UI (com.unity.ugui): Image, showing a sprite; holds sprite, type and fill amount.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		public Type type { get; set; }

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get { return sprite != null ? sprite.texture : null; }
		}

		// The rect takes the sprite's pixel size.
		public override void SetNativeSize()
		{
			if (sprite == null)
				return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
