/*
 * Downloads pictorial textures through a MonoBehaviour that runs the download coroutines, either
 * for one URL info or for batches keyed by int or by list position. The batch methods share one
 * countdown across their asynchronous callbacks and call onFinish when it reaches zero. Entries
 * that are filtered out count down at once without downloading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PictorialManager : Singleton<PictorialManager>
{
	// Current Pictorial
	public AsyncRequest<Pictorial> GetPictorial(MonoBehaviour coroutineExecutor, PictorialUrlInfo urlInfo)
	{
		AsyncRequest<Pictorial> ar = new AsyncRequest<Pictorial>();
		// The request is returned at once and filled later; a null urlInfo sets a null Pictorial
		// right away with no download.
		if (urlInfo == null)
		{
			ar.Set(true, null);
		}
		else
		{
			Util.RunIfAsyncRequestDone(coroutineExecutor, Util.DownloadTexture(urlInfo.url),
				(texture)=> { ar.Set(true, new Pictorial(urlInfo, texture)); }
			);
		}
		return ar;
	}

	public void GetPictorials(MonoBehaviour coroutineExecutor, Dictionary<int, string> urls, Dictionary<int, int> reportCnts, Action<Dictionary<int, Pictorial>> onFinish)
	{
		Dictionary<int, Pictorial> map = new Dictionary<int, Pictorial>();
		int count = urls.Count;

		// Empty input calls onFinish with null, not with an empty map.
		if (count == 0)
		{
			onFinish.CallIfNotNull(null);
			return;
		}

		foreach (KeyValuePair<int, string> kvp in urls)
		{
			// Null URLs and pictorials whose report count reaches banReportCritic get no map
			// entry; e.g. three URLs with one null and one at the limit leave one download and a
			// one-entry map.
			if (kvp.Value == null || (reportCnts.ContainsKey(kvp.Key) && reportCnts[kvp.Key] >= Def.pictorialDefinition.banReportCritic))
			{
				if (--count == 0)
				{
					onFinish.CallIfNotNull(map);
				}
				continue;
			}
			DownloadTexture(coroutineExecutor, kvp.Key, kvp.Value, (key, tex) =>
			{
				map[key] = new Pictorial(tex);
				if (--count == 0)
				{
					onFinish.CallIfNotNull(map);
				}
			});
		}
	}

	public void GetPictorials(MonoBehaviour coroutineExecutor, List<PictorialUrlInfo> urlInfos, Action<List<Pictorial>> onFinish)
	{
		List<Pictorial> list = new List<Pictorial>(urlInfos.Count);
		int count = urlInfos.Count;

		if (count == 0)
		{
			onFinish.CallIfNotNull(list);
		}

		for (int i = 0; i < urlInfos.Count; ++i)
		{
			// Reserving the slot first keeps positions aligned with urlInfos; banned entries keep
			// a Pictorial with no texture instead of being dropped.
			list.Add(null);
			if (urlInfos[i].IsBan() == true)
			{
				list[i] = new Pictorial(urlInfos[i], null);
				if (--count == 0)
				{
					onFinish.CallIfNotNull(list);
				}
				continue;
			}
			DownloadTexture(coroutineExecutor, i, urlInfos[i].url, (index, tex) =>
			{
				list[index] = new Pictorial(urlInfos[index], tex);
				if (--count == 0)
				{
					onFinish.CallIfNotNull(list);
				}
			});
		}
	}

	/// <summary>
	/// Passing the key through the callback gives each download its own index, since in C# the
	/// for-loop variable i is shared by the lambdas of all iterations.
	/// </summary>
	private void DownloadTexture<T>(MonoBehaviour coroutineExecutor, T key, string url, Action<T, Texture2D> onFinish)
	{
		Util.RunIfAsyncRequestDone(coroutineExecutor, Util.DownloadTexture(url), (tex) =>
		{
			onFinish(key, tex);
		});
	}
}
