/*
 * Holds permission checkboxes; checking or clearing "agree all" sets the read-write and camera
 * checkboxes to the same value.
 */
using UnityEngine;

public class PermissionsDialog : ModalPanel
{
	[SerializeField]
	private UGUICheckbox	_checkReadWritePermission;
	[SerializeField]
	private UGUICheckbox	_checkCameraPermission;
	[SerializeField]
	private UGUICheckbox	_checkAgreeAll;

	public void OnCheckedAgreeAll(bool isSet)
	{
		_checkReadWritePermission.Value = isSet;
		_checkCameraPermission.Value = isSet;
	}

	public void OnClickOK()
	{
	}
}
