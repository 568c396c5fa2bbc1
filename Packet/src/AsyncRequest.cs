using System;
using UnityEngine;

// The result of work that finishes later: a coroutine yields on it, or polls isDone, then reads asset.
public class AsyncRequest<T> : Yieldable
{
	private bool done;

	public T asset { get; private set; }

	// called each time the request completes
	public Action OnCompleteHandler;

	public override bool isDone
	{
		get { return done; }
	}

	/// <summary>
	/// Already done with a default asset. OnCompleteHandler is still null when Set runs here, so no
	/// handler fires for this request.
	/// </summary>
	public static AsyncRequest<T> GetDirectReturn()
	{
		AsyncRequest<T> ar = new AsyncRequest<T>();
		ar.Set(true);
		return ar;
	}

	/// <summary>
	/// Each call replaces asset, even Set(false). Every call with isDone true invokes the handler
	/// again.
	/// </summary>
	public void Set(bool isDone, T asset = default(T))
	{
		done = isDone;
		this.asset = asset;
		if (isDone && OnCompleteHandler != null)
		{
			OnCompleteHandler();
		}
	}

	public Coroutine RunIfAsyncRequestDone(MonoBehaviour runner, Action<T> then)
	{
		return Util.RunIfAsyncRequestDone(runner, this, then);
	}
}
