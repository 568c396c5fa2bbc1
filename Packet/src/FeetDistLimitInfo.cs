/*
 * Plain data component holding a knee distance limit and a feet distance limit.
 */
using UnityEngine;

public class FeetDistLimitInfo : MonoBehaviour
{
    public float maxKneeDist;
    public float maxFeetDist;
}
