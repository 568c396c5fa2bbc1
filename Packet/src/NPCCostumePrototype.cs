/*
 * Plain data for one costume part: its type, part name, asset name and a list of palette strings.
 * The three-argument constructor leaves the palette null. Every constructor leaves showPallete
 * false.
 */
using System.Collections.Generic;

public class NPCCostumePrototype
{
    public PartType partType;
    public string partName;
    public string assetName;
    public List<string> p; //파레트

    public NPCCostumePrototype()
    { }

    public NPCCostumePrototype(PartType partType, string partName, string assetName) : this(partType, partName, assetName, null)
    { 
    }

    public NPCCostumePrototype(PartType partType, string partName, string assetName, List<string> p)
    {
        this.partType = partType;
        this.partName = partName;
        this.assetName = assetName;
        this.p = p;
        
        showPallete = false;
    }

    public bool showPallete { get; set; }
}
