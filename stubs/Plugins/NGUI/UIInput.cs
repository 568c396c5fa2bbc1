// Stand-in for NGUI (Tasharen): UIInput, holding the typed text.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// Plain stored text here; NGUI's setter also refreshes the label and fires onChange.
	/// </summary>
	public string value { get; set; } = "";
}
