/*
 * Holds enhancement data keyed by string id, where each entry pairs a part and item level with a
 * list of grade requirements.
 */
using System.Collections.Generic;

public class CEnhanceDefinition
{
    public Dictionary<string, EnhancePrototype> enhance;

    public class EnhancePrototype
    {
        public string part;
        public int itemLevel;
        public List<EnhanceGradePrototype> grade;
    }

    public class EnhanceGradePrototype
    {
        public int reqMin;
        public int reqMoney;
        public int statBonus;
    }
}
