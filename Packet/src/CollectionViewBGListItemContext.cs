/*
 * Setting bgName fetches the Texture2D of that name from the asset bundle through CachedAsset and
 * puts it on the image right away.
 */
using UnityEngine;
using UnityEngine.UI;

// The background picture of a collection set.
public class CollectionViewBGListItemContext : ListItemContext
{
	[SerializeField]
	RawImage _image;

	private string _bgName;
	public string bgName
	{
		get
		{
			return _bgName;
		}
		set
		{
			_bgName = value;
			_image.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, _bgName);
		}
	}
}
