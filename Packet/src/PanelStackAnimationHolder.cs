/*
 * A component whose public field holds a PanelStackAnimation reference.
 */
using UnityEngine;

public class PanelStackAnimationHolder : MonoBehaviour
{
    public PanelStackAnimation panelStackAnimation;
}
