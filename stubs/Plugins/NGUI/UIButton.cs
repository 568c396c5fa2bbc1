// Stand-in for NGUI (Tasharen): UIButton, holding its default colour.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public Color defaultColor { get; set; } = Color.white;
}
