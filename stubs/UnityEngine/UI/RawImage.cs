// Stand-in for Unity UI (com.unity.ugui): RawImage, showing a texture; holds texture and uvRect.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public override Texture mainTexture
		{
			get { return texture; }
		}

		// The rect takes the texture's pixel size times the uvRect.
		public override void SetNativeSize()
		{
			if (texture == null)
				return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(Mathf.Round(texture.width * uvRect.width), Mathf.Round(texture.height * uvRect.height));
		}
	}
}
