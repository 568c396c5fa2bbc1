/*
 * Holds a character's costume list with its id, name, gender and owner, using empty defaults
 * rather than null.
 */
using System.Collections.Generic;

/// <summary>
/// 소즈 의상 홀더
/// </summary>
public class CCharacterCostumeHolder
{
    public string id = string.Empty;
    public string name = string.Empty;
    public Gender gender;
    public string ownerId = string.Empty;

    public List<CostumeInfo> costumes = new List<CostumeInfo>();
}
