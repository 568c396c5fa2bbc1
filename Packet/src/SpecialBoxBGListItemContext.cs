using UnityEngine;
using UnityEngine.UI;

// The background picture of a special box set.
public class SpecialBoxBGListItemContext : ListItemContext
{
	[SerializeField]
	RawImage _image;

	private string _imgName;
	public string imgName
	{
		get
		{
			return _imgName;
		}
		set
		{
			_imgName = value;
			// Setting the name loads and shows the texture straight away, from the asset bundle.
			_image.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, _imgName);
		}
	}
}
