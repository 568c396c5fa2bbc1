/*
 * Marks GameObjects as runtime-generated by adding a name prefix and deactivating them, and
 * detects them by that prefix.
 */
using UnityEngine;

public static class GameObjectExtension
{
    public const string runtimeGeneratedLiaObjectName = "_rglo_";
    public static GameObject SetAsRuntimeGeneratedLiaObject(this GameObject go)
    {
        // Returns the same object so calls can be chained; any object whose name already starts
        // with the prefix is treated as marked.
        go.name = runtimeGeneratedLiaObjectName + go.name;
        go.SetActive(false);
        return go;
    }

    public static bool IsRuntimeGeneratedLiaObject(this GameObject go)
    {
        return go.name.StartsWith(runtimeGeneratedLiaObjectName);
    }
}

public class LiaBase : MonoBehaviour
{

}
