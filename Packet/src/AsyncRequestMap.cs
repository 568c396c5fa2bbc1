using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyed requests that are awaited together.
/// </summary>
public class AsyncRequestMap<TKey, T, S> : Dictionary<TKey, T> where T : AsyncRequest<S>
{ 
	// every request of the map is done
	public bool isDone
	{
		get
		{
			// An empty map reports done.
			foreach (T request in Values)
			{
				if (!request.isDone)
				{
					return false;
				}
			}
			return true;
		}
	}
}
