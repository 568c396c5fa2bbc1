using System.Collections;

// Something a coroutine can yield on: it waits a frame at a time until isDone.
public abstract class Yieldable : IEnumerator
{
	public abstract bool isDone { get; }

	object IEnumerator.Current
	{
		get { return null; }
	}

	/// <summary>
	/// False ends the wait. Current is null, so isDone is rechecked each frame.
	/// </summary>
	bool IEnumerator.MoveNext()
	{
		return !isDone;
	}

	void IEnumerator.Reset()
	{
	}
}
