/// <summary>
/// One gacha bundle entry holding a reward type, a costume id and prob; the copy constructor
/// duplicates all three fields.
/// </summary>
public class GachaBundlesProbPrototype
{
    public RewardType type;
    public string costumeId = null;
    public int prob = 0;
    public GachaBundlesProbPrototype() { }

    public GachaBundlesProbPrototype(GachaBundlesProbPrototype o)
    {
        this.type = o.type;
        this.costumeId = o.costumeId;
        this.prob = o.prob;
    }
}
