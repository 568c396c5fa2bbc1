// Stand-in for Unity UI (com.unity.ugui): MaskableGraphic, a Graphic that masks can clip.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
