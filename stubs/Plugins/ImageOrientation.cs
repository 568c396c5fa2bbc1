// Stand-in for the Image and Video Picker plug-in: the picked image's orientation, in iOS UIImageOrientation order.
namespace ImageAndVideoPicker
{
	public enum ImageOrientation
	{
		ImageOrientation_Up,
		ImageOrientation_Down,
		ImageOrientation_Left,
		ImageOrientation_Right,
		ImageOrientation_UpMirrored,
		ImageOrientation_DownMirrored,
		ImageOrientation_LeftMirrored,
		ImageOrientation_RightMirrored
	}
}
