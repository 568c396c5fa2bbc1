/// <summary>
/// Creates one shared T lazily with new T() on the first read of instance.
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new T();
			}
			return _instance;
		}
	}
}
