/*
 * Holds a LayeredAvatar's shading values (base, highlight and shadow colours, ramp threshold and
 * smoothing, six directional ambient colours and rim settings) so they can be kept apart from the
 * avatar and applied again later. GetFrom copies them out of an avatar, and the LayeredAvatar
 * constructor runs it at creation; SetTo writes them back.
 */
using UnityEngine;

public class AvatarShaderSetting
{
    public Color color;
    public Color hColor;
    public Color sColor;
    public float rampThreshold;
    public float rampSmooth;

    public Color ambientRight;
    public Color ambientLeft;
    public Color ambientTop;
    public Color ambientBottom;
    public Color ambientFront;
    public Color ambientBack;

    public bool hasRim;
    public bool hasMultiRim;
    public Color rimColor;
    public float rimMin;
    public float rimMax;

    /// <summary>
    /// Leaves every field at its type default: colours (0,0,0,0), floats 0, both rim flags false.
    /// </summary>
    public AvatarShaderSetting()
    {
    }
    public AvatarShaderSetting(LayeredAvatar a)
    {
        GetFrom(a);
    }

    public void GetFrom(LayeredAvatar a)
    {
        this.color = a.color;
        this.hColor = a.hColor;
        this.sColor = a.sColor;
        this.rampThreshold = a.rampThreshold;
        this.rampSmooth = a.rampSmooth;
        this.ambientRight = a.ambientRight;
        this.ambientLeft = a.ambientLeft;
        this.ambientTop = a.ambientTop;
        this.ambientBottom = a.ambientBottom;
        this.ambientFront = a.ambientFront;
        this.ambientBack = a.ambientBack;

        this.hasRim = a.hasRim;
        this.hasMultiRim = a.hasMultiRim;
        this.rimColor = a.rimColor;
        this.rimMin = a.rimMin;
        this.rimMax = a.rimMax;
    }
    
    /// <summary>
    /// The rim flags are assigned and UpdateShaderIfDirty(false) is called before anything else, so
    /// that call sees the new flags; the colours, ramp and rim values are assigned after it.
    /// </summary>
    public void SetTo(LayeredAvatar a)
    {
        a.hasRim = hasRim;
        a.hasMultiRim = hasMultiRim;
        a.UpdateShaderIfDirty(false);

        a.color = color;
        a.hColor = hColor;
        a.sColor = sColor;
        a.rampThreshold = rampThreshold;
        a.rampSmooth = rampSmooth;

        a.ambientRight = ambientRight;
        a.ambientLeft = ambientLeft;
        a.ambientTop = ambientTop;
        a.ambientBottom = ambientBottom;
        a.ambientFront = ambientFront;
        a.ambientBack = ambientBack;

        a.rimColor = rimColor;
        a.rimMin = rimMin;
        a.rimMax = rimMax;
    }
}
