using UnityEngine;

// A list row that is one button: its sprite, its button with the normal color, and an overlay over it.
public class SimpleButtonContext : ListItemContext
{
	[SerializeField]
	protected UISprite _overlay;

	protected UISprite selfSprite;
	protected UIButton selfButton;
	protected Color NormalColor;
}
