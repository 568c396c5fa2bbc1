/*
 * Confirms sharing a result image. Init shows the texture and stores the share key, the reason and
 * an optional link. OnClickShare writes a resized JPG to persistent storage and opens the share
 * dialog, then closes this panel once the dialog appears. The displayed texture is destroyed on
 * disappear unless the caller asked to keep it.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;

public class SnSShareConfirmPanel : PanelContext
{
	[SerializeField]
	private RawImage _resultRawImage;

	private Texture2D resultTex;
	private bool dontDestroyTexture = false;
	private string shareMsgKey;
	private string pictorialUrl;
	private SNSShareDialog.ShareReason shareReason;

	private SnSShareConfirmPanel()
	{
		_showStatusBar = false;
		_opaqueFullscreen = false;
	}

	public override bool IsLogicalSubPanel() { return true; }

	/// <summary>
	/// When dontDestroyTexture is true the caller keeps the texture; otherwise it is destroyed here
	/// and the image slot is cleared.
	/// </summary>
	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		if(!dontDestroyTexture && _resultRawImage.texture != null) {
			Destroy(_resultRawImage.texture);
			_resultRawImage.texture = null;
		}
	}

	public void Init(Texture2D resultTex, string shareMsgKey, SNSShareDialog.ShareReason shareReason, string pictorialUrl = null, bool dontDestroyTexture = false)
	{
		this.resultTex = resultTex;
		this.shareMsgKey = shareMsgKey;
		this.dontDestroyTexture = dontDestroyTexture;
		this.shareReason = shareReason;
		this.pictorialUrl = pictorialUrl;

		_resultRawImage.texture = resultTex;
	}

	/// <summary>
	/// Bilinear resample into a new mipmapped texture of the source format. Pixel px maps to column
	/// px % width and row px / width, sampled at those fractions of the source; with width 500, px
	/// 1003 is column 3, row 2. Apply then uploads the pixels.
	/// </summary>
	Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
		Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
		
		Color[] rpixels = result.GetPixels(0);
		float incX = (1.0f / (float)targetWidth);
		float incY = (1.0f / (float)targetHeight);
		
		for (int px = 0; px < rpixels.Length; px++) {
			rpixels[px] = source.GetPixelBilinear(incX*((float)px%targetWidth), incY*((float)Mathf.Floor(px/targetWidth)));
		}
		result.SetPixels(rpixels,0);
		result.Apply();
		return result;
	}

	public void OnClickShare()
	{
		// Sharing is allowed only for non-guest logins made through Kakao; any other case shows a
		// message.
		if(Seltaria.SeltariaSDK.Instance.IsGuest || Seltaria.SeltariaSDK.Instance.LoggedInAuthType != Seltaria.AuthType.kakao)
		{
			UI.ShowMessageBoxST("ShareOnlyByKakao");
			return;
		}

		// The timestamp has one-second resolution, so two shares within the same second use the
		// same path.
		string fileName = "iloveit_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
		string imagePath = Application.persistentDataPath + "/" + fileName;
		// The image is always resized to 500×840, whatever the source aspect ratio.
		File.WriteAllBytes(imagePath, ScaleTexture(resultTex, 500, 840).EncodeToJPG());

		UI.Appear<SNSShareDialog>(delegate(SNSShareDialog p) {
			p.InitByTexturePath(imagePath, shareMsgKey, shareReason, pictorialUrl);
		}, delegate(SNSShareDialog p) {
			UI.Disappear(this);
		});
	}
}
