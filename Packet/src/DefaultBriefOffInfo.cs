/*
 * Empty component with only an explicit parameterless constructor.
 */
using UnityEngine;

public class DefaultBriefOffInfo : MonoBehaviour
{
    public DefaultBriefOffInfo()
    {

    }
}
