/*
 * Pairs one background shader setting, null by default, with an initially empty list of light
 * settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundSetting
{
    public BackgroundShaderSetting bgss;
    public List<BackgroundLightSetting> bglsList = new List<BackgroundLightSetting>();
}
