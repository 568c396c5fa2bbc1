using UnityEngine;

// An outline around the Graphic it sits on: its color and its distance.
public class BetterOutline : MonoBehaviour
{
	public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
	/// <summary>
	/// Default offset is one unit along +x and one unit along -y.
	/// </summary>
	public Vector2 effectDistance = new Vector2(1f, -1f);
}
