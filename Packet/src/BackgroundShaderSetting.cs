/*
 * Holds an AvatarLighting's colours, rim settings, six directional ambient colours and shadow
 * options. GetFrom and SetTo cover the same sixteen fields in both directions, so capturing and
 * then applying returns the component to the captured values.
 */
using UnityEngine;

public class BackgroundShaderSetting
{
    public Color color;
    public Color hColor;
    public Color sColor;

    /// <summary>
    /// Without GetFrom, rim starts enabled and the shadow colour white; every other field keeps its
    /// type default.
    /// </summary>
    public bool hasRim = true;
    public bool hasMultiRim;
    public Color RimColor;
    public float RimMin;
    public float RimMax;

    public Color AmbRight;
    public Color AmbLeft;
    public Color AmbTop;
    public Color AmbBottom;
    public Color AmbFront;
    public Color AmbBack;

    public bool hasShadow;
    public Color shadowColor = Color.white;

    public BackgroundShaderSetting()
    {
    }
    public BackgroundShaderSetting(AvatarLighting a)
    {
        GetFrom(a);
    }

    public void GetFrom(AvatarLighting a)
    {
        this.color = a.color;
        this.hColor = a.hColor;
        this.sColor = a.sColor;
        this.hasRim = a.hasRim;
        this.hasMultiRim = a.hasMultiRim;
        this.RimColor = a.RimColor;
        this.RimMin = a.RimMin;
        this.RimMax = a.RimMax;
        this.AmbRight = a.AmbRight;
        this.AmbLeft = a.AmbLeft;
        this.AmbTop = a.AmbTop;
        this.AmbBottom = a.AmbBottom;
        this.AmbFront = a.AmbFront;
        this.AmbBack = a.AmbBack;
        this.hasShadow = a.hasShadow;
        this.shadowColor = a.shadowColor;
    }

    /// <summary>
    /// Every field is assigned directly, with no shader refresh call between the assignments.
    /// </summary>
    public void SetTo(AvatarLighting a)
    {
        a.color = color;
        a.hColor = hColor;
        a.sColor = sColor;
        a.hasRim = hasRim;
        a.hasMultiRim = hasMultiRim;
        a.RimColor = RimColor;
        a.RimMin = RimMin;
        a.RimMax = RimMax;
        a.AmbRight = AmbRight;
        a.AmbLeft = AmbLeft;
        a.AmbTop = AmbTop;
        a.AmbBottom = AmbBottom;
        a.AmbFront = AmbFront;
        a.AmbBack = AmbBack;
        a.hasShadow = hasShadow;
        a.shadowColor = shadowColor;
    }
}
