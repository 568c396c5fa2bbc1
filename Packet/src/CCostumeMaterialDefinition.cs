/// <summary>
/// Holds material prototypes and two drop-info maps; GetDropInfos returns dropInfos_m when the
/// current character's gender is Gender.m, and dropInfos_w otherwise.
/// </summary>
public class MaterialPrototype
{
    public int grade;
    public string icon;
    public int sellPrice;
    public MaterialKind kind;
}

public class CCostumeMaterialDefinition
{
    public Map<MaterialPrototype> materials;
    public Map<DropInfosPrototype> dropInfos_w;
    public Map<DropInfosPrototype> dropInfos_m;

    public Map<DropInfosPrototype> GetDropInfos()
    {
        if (GameData.Character.gender == Gender.m)
        {
            return dropInfos_m;
        }
        else
        {
            return dropInfos_w;
        }
    }
}
