/*
 * Captures a Light's colour, intensity, bounce intensity and local rotation as plain fields and
 * restores them with SetTo, forcing it to a shadowless directional light.
 */
using UnityEngine;

public class BackgroundLightSetting
{
    public Color color;
    public float intensity;
    public float bounceIntensity;

    public float localEulerAngles_x;
    public float localEulerAngles_y;
    public float localEulerAngles_z;

    public BackgroundLightSetting()
    {
    }

    public BackgroundLightSetting(Light l)
    {
        GetFrom(l);
    }

    public void GetFrom(Light l)
    {
        this.color = l.color;
        this.intensity = l.intensity;
        this.bounceIntensity = l.bounceIntensity;

        // Local Euler angles are stored, so restoring the same world direction needs the light
        // under an equally oriented parent.
        localEulerAngles_x = l.transform.localEulerAngles.x;
        localEulerAngles_y = l.transform.localEulerAngles.y;
        localEulerAngles_z = l.transform.localEulerAngles.z;
    }
    
    public void SetTo(Light l)
    {
        l.color = color;
        l.intensity = intensity;
        l.bounceIntensity = bounceIntensity;
        l.transform.localEulerAngles = new Vector3(localEulerAngles_x, localEulerAngles_y, localEulerAngles_z);
        // The type and shadow mode are not captured; SetTo always sets them this way, whatever the
        // light had before.
        l.type = LightType.Directional;
        l.shadows = LightShadows.None;
    }
}
