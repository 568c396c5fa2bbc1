// Stand-in for the Sprite Mask plug-in: the mask a scrolling grid refreshes when its items move; nothing is drawn.
using UnityEngine;

public class SpriteMask : MonoBehaviour
{
	public void update()
	{
	}
}
