/// <summary>
/// Wraps UnityEngine.PlayerPrefs with static dictionaries for float and string values. A get reads
/// PlayerPrefs only on the first request for a key, and a set writes to both the dictionary and
/// PlayerPrefs.
/// </summary>
public class CachedPlayerPrefs
{
    private static System.Collections.Generic.Dictionary<string, string> cachedString = new System.Collections.Generic.Dictionary<string, string>();
    private static System.Collections.Generic.Dictionary<string, float> cachedFloat = new System.Collections.Generic.Dictionary<string, float>();

    public static float GetFloat(string key, float defaultValue = 0)
    {
        // The first read caches whatever PlayerPrefs returns, the default included, so a later
        // call with a different default still gets the first value.
        if (!cachedFloat.TryGetValue(key, out float ret))
        {
            ret = UnityEngine.PlayerPrefs.GetFloat(key, defaultValue);
            cachedFloat[key] = ret;
            return ret;
        }
        return ret;
    }

    public static string GetString(string key, string defaultValue = "")
    {
        if (!cachedString.TryGetValue(key, out string ret))
        {
            ret = UnityEngine.PlayerPrefs.GetString(key, defaultValue);
            cachedString[key] = ret;
            return ret;
        }
        return ret;
    }


    public static void SetFloat(string key, float value)
    {
        // The cache is updated together with PlayerPrefs, so later gets return the new value
        // without reading PlayerPrefs.
        cachedFloat[key] = value;
        UnityEngine.PlayerPrefs.SetFloat(key, value);
    }

    public static void SetString(string key, string value)
    {
        cachedString[key] = value;
        UnityEngine.PlayerPrefs.SetString(key, value);
    }
}
