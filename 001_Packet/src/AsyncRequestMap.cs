using System.Collections.Generic;
using UnityEngine;

public class AsyncRequestMap<TKey, T, S> : Dictionary<TKey, T> where T : AsyncRequest<S>
{ 
}
