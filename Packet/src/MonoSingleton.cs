using UnityEngine;

// A component made on first use, on its own GameObject that lives across scenes.
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	private static T _instance;

	public static T instance
	{
		get
		{
			// Unity's null test is also true once the object is destroyed, so a destroyed instance
			// is made again.
			if (_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<T>();
				_instance.Init();
			}
			return _instance;
		}
	}

	// called once, right after the instance is made
	public virtual void Init()
	{
	}

	// drops the instance; the next use makes a fresh one
	public virtual void Clear()
	{
		// Clear on a copy that is not the instance leaves the instance in place but still destroys
		// that copy.
		if (_instance == this)
		{
			_instance = null;
		}
		Destroy(gameObject);
	}
}
