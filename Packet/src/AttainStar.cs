/*
 * Exposes inspector-set references to three star sprites and a progress bar, and nothing more.
 */
using UnityEngine;

public class AttainStar : MonoBehaviour
{
	[SerializeField]
	protected UISprite first_star;
	[SerializeField]
	protected UISprite second_star;
	[SerializeField]
	protected UISprite third_star;
	[SerializeField]
	protected UIProgressBar progressBar;
}
