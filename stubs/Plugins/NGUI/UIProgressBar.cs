// Stand-in for NGUI (Tasharen): UIProgressBar, only referenced as a field type.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
}
