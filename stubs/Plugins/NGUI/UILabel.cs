// Stand-in for NGUI (Tasharen): UILabel, the base of the game's UILabelEx; drawing does nothing.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	protected bool shouldBeProcessed { get; set; }
}
