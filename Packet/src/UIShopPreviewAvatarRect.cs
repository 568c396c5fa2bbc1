using UnityEngine;
using UnityEngine.EventSystems;

// the UI area over the dress room avatar: a tap zooms the camera in or out (unless lockZoomCam), a drag turns the avatar
public class UIShopPreviewAvatarRect : MonoBehaviour, IPointerClickHandler, IDragHandler
{
	// set by the panel once its avatar is loaded, not part of the prefab
	[System.NonSerialized]
	public LayeredAvatar avatar;
	public bool lockZoomCam;
	public ShopCamera shopCamScript;
	public ShopBackground shopBgScript;

	private bool zoomedIn;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (lockZoomCam)
		{
			return;
		}
		// The state flips even with neither script set, so taps keep alternating.
		zoomedIn = !zoomedIn;
		if (shopBgScript != null)
		{
			if (zoomedIn)
			{
				shopBgScript.ZoomIn();
			}
			else
			{
				shopBgScript.ZoomOut();
			}
		}
		if (shopCamScript != null)
		{
			// Halving then doubling brings the distance back after every pair of taps.
			shopCamScript.distanceOfTarget *= zoomedIn ? 0.5f : 2f;
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (avatar != null)
		{
			// Half a degree per pixel; dragging right turns the avatar the negative way.
			avatar.transform.Rotate(0f, -eventData.delta.x * 0.5f, 0f);
		}
	}
}
