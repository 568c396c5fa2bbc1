// Stand-in for NGUI (Tasharen): UISprite, holding its sprite name; drawing does nothing.
using UnityEngine;

public class UISprite : MonoBehaviour
{
	public string spriteName { get; set; }

	public void MakePixelPerfect()
	{
	}
}
