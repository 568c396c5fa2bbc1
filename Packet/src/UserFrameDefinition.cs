using System.Collections.Generic;

/// <summary>
/// 등급 프레임 정의서 항목
/// </summary>
public class UserFramePrototype
{
    public string borderImag;
    public string starImg;
}
/// <summary>
/// Deserialized as Def.userFrameDefinition; frames maps a key to border and star image names.
/// </summary>
public class CUserFrameDefinition
{
    /// <summary>
    /// 등급 프레임 정의서
    /// </summary>
    public Dictionary<string, UserFramePrototype> frames;
}
