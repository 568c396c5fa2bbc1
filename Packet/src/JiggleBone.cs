/*
 * Abstract base for bone components that must support ResetStatus, plus static helpers that
 * classify bones by name prefix.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class JiggleBone : MonoBehaviour
{
    public const string springBonePrefix = "jb_";
    public const string braceletBonePrefix = "bb_";
    public const string controllerBonePrefix = "cb_";

    public static bool IsBipedName (string name)
    {
        return name[0] == 'B' && name[1] == 'i' && name[2] == 'p';
    }

    public static bool IsJiggleBoneName (string name)
    {
        // Accepts the jb_, bb_ and cb_ prefixes, checked character by character.
        return name[1] == 'b' && name[2] == '_' &&
            (name[0] == 'j' || name[0] == 'b' || name[0] == 'c');
    }

    public static List<Transform> GetChildJiggleBones (Transform bone)
    {
        List<Transform> o = new List<Transform>();
        for (int i = 0; i < bone.childCount; i++) {
            Transform child = bone.GetChild(i);
            string childName = child.name;
            // Only direct children are scanned, and only spring-bone and Bip children are
            // collected, not bracelet or controller bones.
            if (childName.StartsWith (springBonePrefix) || childName.StartsWith ("Bip"))
                o.Add (child);
        }
        return o;
    }

    public abstract void ResetStatus ();
}
