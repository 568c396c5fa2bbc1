/*
 * Unity component storing a side marker, hand and arm widths, and a skirt flag.
 */
using UnityEngine;

public class LimitHandAndArmInfo : MonoBehaviour
{
    public enum LR
    {
        left, right
    }

    public LR lr;

    public float handW;
    public float armW;
    public bool armAgnleAdjustBySkirt;
}
