/*
 * Explains why a camera or gallery permission is needed before it is requested. Init shows only
 * the child of _areaDialog named "area" plus the permission type name, and loads title and
 * description strings specific to the OS. OK runs the stored callback and then dismisses the
 * dialog.
 */
using UnityEngine;

public class PermissionsAgreeDialog : ModalPanel
{
	[SerializeField] GameObject _areaDialog;
	[SerializeField] UnityEngine.UI.Text _cameraTitle;
	[SerializeField] UnityEngine.UI.Text _cameraOptionalText;
	[SerializeField] UnityEngine.UI.Text _galleryTitle;
	[SerializeField] UnityEngine.UI.Text _galleryOptionalText;

	NativeProvider.PermissionType permType;
	System.Action onClickOk;

	public void Init(NativeProvider.PermissionType permType, System.Action onClickOk)
	{
		this.permType = permType;
		this.onClickOk = onClickOk;

		for (int i = 0; i < _areaDialog.transform.childCount; ++i)
		{
			var accessoryTransform = _areaDialog.transform.GetChild(i);
			// Example: CAMERA activates the child named areaCAMERA and hides every other child.
			accessoryTransform.gameObject.SetActive(accessoryTransform.name == ("area" + permType.ToString()));
		}

		var os = PhoneInterface.GetOS();
		if (permType == NativeProvider.PermissionType.CAMERA)
		{
			// Keys end with the value from PhoneInterface.GetOS, so each platform has its own
			// text.
			_cameraTitle.text			= ST.Get("PermissionsDialog_Camera_"			+ os);
			_cameraOptionalText.text	= ST.Get("PermissionsDialog_CameraDescOptional_"+ os);
		}
		else if (permType == NativeProvider.PermissionType.GALLERY)
		{
			_galleryTitle.text			= ST.Get("PermissionsDialog_Gallery_"			+ os);
			_galleryOptionalText.text	= ST.Get("PermissionsDialog_GalleryDescOptional_"+ os);
		}
	}

	public void OnClickOK()
	{
		onClickOk.CallIfNotNull();
		UI.Disappear(this, null, true);
	}

	/// <summary>
	/// Returning true consumes the back key, so this dialog closes only through OK.
	/// </summary>
	public override bool OnHardwareBack(System.Action action = null)
	{
		// NOP
		return true;
	}
}
