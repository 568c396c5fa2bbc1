/*
 * Serializable morph entry whose index, weight and duration are copied from a MorphInfo's i, w and
 * d.
 */
using UnityEngine;

[System.Serializable]
public class Morph
{
    public int index;
    public float weight;
    public float duration;

    public Morph() { }

    public Morph(MorphInfo mi)
    {
        index = mi.i;
        weight = mi.w;
        duration = mi.d;
    }
}
