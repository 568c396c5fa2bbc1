using UnityEngine;

// Holds a prefab and makes its instance under this object on first need.
public class PrefabLoader : MonoBehaviour
{
	[SerializeField]
	private GameObject _prefab;

	private GameObject instance;

	/// <summary>
	/// Spawns at most once. A destroyed instance compares equal to null in Unity, so it is spawned
	/// again.
	/// </summary>
	public void EnsureLoad()
	{
		if (this.instance == null)
		{
			this.instance = ObjectPool.SpawnChild(this.gameObject, this._prefab);
		}
	}

	/// <summary>
	/// Loads on demand, so callers need not call EnsureLoad first.
	/// </summary>
	public T GetObject<T>() where T : Component
	{
		EnsureLoad();
		T component = this.instance.GetComponent<T>();
		if (component == null)
		{
			// a blank stand-in prefab lacks the component its users expect
			component = this.instance.AddComponent<T>();
		}
		return component;
	}

	/// <summary>
	/// Gives the instance back to the pool and forgets it; the next EnsureLoad spawns a fresh one.
	/// </summary>
	public void Dispose()
	{
		if (this.instance != null)
		{
			ObjectPool.Unspawn(this.instance, true);
			this.instance = null;
		}
	}
}
