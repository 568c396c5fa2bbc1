/// <summary>
/// Camera tuning values: field-of-view bounds, move and zoom sensitivity, and rotation limits.
/// </summary>
public class CPictorialStudio
{
	public float minimumFOV;

	public float maximumFOV; 

	public float moveSensitivity;

	public float zoomSensitivity;

	public float yRotationAngleLimit;

	public float yRotationSensitivity;

	public float xRotationSensitivity;
}
