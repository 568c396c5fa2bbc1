/*
 * Holds six shader type names in a fixed order in a static array.
 */
using UnityEngine;

public class ShaderTypeHelper
{
    public static readonly string[] shaderTypeNames = new string[]
    {
        "Opaque", "AlphaBlend", "AlphaTest",
        "Face", "AlphaBlendFace", "AlphaBlendMask"
    };
}
