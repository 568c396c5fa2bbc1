/// <summary>
/// Holds the outcome of building lia objects from JSON: either a map from names to objects, or just
/// an internal reference layer name, in which case objs stays null.
/// </summary>
public class LiaObjectMakeResult
{
    public System.Collections.Generic.Dictionary<string, UnityEngine.GameObject> objs;
    public string irefLayerName;

    public LiaObjectMakeResult() { objs = new System.Collections.Generic.Dictionary<string, UnityEngine.GameObject>(); }
    public LiaObjectMakeResult(string irefLayerName) { this.irefLayerName = irefLayerName; }
    public void Add(string name, UnityEngine.GameObject obj) { objs.Add(name, obj); }
}
