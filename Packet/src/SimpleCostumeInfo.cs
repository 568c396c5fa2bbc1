/*
 * Costume record whose GetCostumeInfo builds a CostumeInfo from type, di and p, passing deepCopy
 * through; st is not passed.
 */
using System.Collections.Generic;

public class SimpleCostumeInfo
{
    public string type;
    public List<string> p;
    public string st;

    protected string _di;
    public string di
    { get { return _di; } set { _di = value; } }

    public CostumeInfo GetCostumeInfo(bool deepCopy)
    {
        return new CostumeInfo(type, di, p, deepCopy);
    }
}
