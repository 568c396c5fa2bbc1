using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public static class Util
{
	#region time

	private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	// server clock minus device clock, in milliseconds
	private static long serverTimeOffsetMs;

	// the server's time zone (KST)
	public const int ServerTimeOffsetAsMin = 9 * 60;

	// Called by the packet layer with each reply's "now" (server UTC milliseconds).
	public static void SetServerTime(long nowMs)
	{
		// Example: nowMs 1,000,500 while the device reads 1,000,000 gives an offset of 500, so
		// SyncUtcNow runs half a second ahead of DateTime.UtcNow. Until the first call the offset
		// is 0 and the device clock is used as is.
		serverTimeOffsetMs = nowMs - GetJavaScriptTimestamp();
	}

	public static DateTime SyncUtcNow
	{
		get { return DateTime.UtcNow.AddMilliseconds(serverTimeOffsetMs); }
	}

	// server-synchronised now on the server's local clock
	public static DateTime SyncNow
	{
		get { return GetServerLocalDateTime(SyncUtcNow); }
	}

	public static DateTime GetServerLocalDateTime(DateTime utc)
	{
		// Only shifts the value by nine hours; Kind is kept, so a UTC input still reports Utc. Use
		// the result for display and day math, never as a UTC time.
		return utc.AddMinutes(ServerTimeOffsetAsMin);
	}

	// Days from 'from' to 'to', a day starting at initHour o'clock KST.
	public static int GetDayDiffBasedOnZeroKST(DateTime from, DateTime to, int initHour = 0)
	{
		// Subtracting initHour before taking the date moves the day boundary. Example with
		// initHour 5: 04:59 KST still counts as the previous day, 05:00 as the new one.
		DateTime fromDay = GetServerLocalDateTime(from).AddHours(-initHour).Date;
		DateTime toDay = GetServerLocalDateTime(to).AddHours(-initHour).Date;
		return (toDay - fromDay).Days;
	}

	// The next UTC time at which the KST clock reads hour:00.
	public static DateTime GetNextDtmFromFixedHour(int hour)
	{
		DateTime now = SyncNow;
		DateTime next = now.Date.AddHours(hour);
		// An hour already reached today, including exactly now, moves to tomorrow. Example: at
		// 09:00 KST, hour 9 gives tomorrow's 09:00.
		if (next <= now)
		{
			next = next.AddDays(1);
		}
		// Back from KST to UTC: hour 0 KST is 15:00 UTC of the previous day.
		return next.AddMinutes(-ServerTimeOffsetAsMin);
	}

	public static TimeSpan GetRemainTime(DateTime utc)
	{
		return utc - SyncUtcNow;
	}

	public static bool IsTimeWithinRange(DateTime time, DateTime from, DateTime to)
	{
		// Half-open range: a time equal to 'to' is outside.
		return from <= time && time < to;
	}

	public static string GetFormattedDateStringKst(DateTime utc)
	{
		return GetServerLocalDateTime(utc).ToString("yyyy.MM.dd", CultureInfo.InvariantCulture);
	}

	public static string GetDateStrForMessenger(long javaScriptTimestamp)
	{
		DateTime time = GetServerLocalDateTime(JavaScriptTimestampToDateTime(javaScriptTimestamp));
		// Messages from the current KST day show only the time of day.
		string format = (time.Date == SyncNow.Date) ? "HH:mm" : "yyyy.MM.dd HH:mm";
		return time.ToString(format, CultureInfo.InvariantCulture);
	}

	// A (Mongo) object id starts with its creation time: 8 hex digits of Unix seconds. An object made on the client (a
	// tutorial's sample appraisal) has no id yet: made now.
	public static DateTime GetDateFromObjectId(string objectId)
	{
		if (string.IsNullOrEmpty(objectId))
			return SyncUtcNow;
		// Reads the first 8 characters as hex seconds, e.g. "00000064" is 100 seconds after the
		// epoch. An id shorter than 8 characters or with non-hex digits throws.
		return UnixTimeStampToDateTime(Convert.ToInt64(objectId.Substring(0, 8), 16));
	}

	public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
	{
		return epoch.AddSeconds(unixTimeStamp);
	}

	public static int DateTimeToUnixTimeStamp(DateTime utc)
	{
		// Fractions of a second are cut off.
		return (int)(utc - epoch).TotalSeconds;
	}

	public static int GetCurrentUtcTimestamp()
	{
		return DateTimeToUnixTimeStamp(SyncUtcNow);
	}

	public static DateTime JavaScriptTimestampToDateTime(long javaScriptTimestamp)
	{
		return epoch.AddMilliseconds(javaScriptTimestamp);
	}

	// the device clock, in milliseconds
	public static long GetJavaScriptTimestamp()
	{
		// Must stay the unsynchronised device clock: SetServerTime measures the offset against it.
		return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
	}

	// the server-synchronised clock, in milliseconds
	public static long GetCurrentJavascriptTimestamp()
	{
		return (long)(SyncUtcNow - epoch).TotalMilliseconds;
	}

	#endregion

	#region text and numbers

	public static string ToRoman(int number)
	{
		// Greedy from the largest value down; the subtractive pairs make 4 "IV", not "IIII".
		// Example: 1994 is M, CM, XC, IV. Zero or a negative number gives an empty string.
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		var sb = new StringBuilder();
		for (int i = 0; i < values.Length; i++)
		{
			while (number >= values[i])
			{
				sb.Append(numerals[i]);
				number -= values[i];
			}
		}
		return sb.ToString();
	}

	public static string RemoveEmoji(string text)
	{
		var sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			// Drops every surrogate half, so all characters outside the Basic Multilingual Plane
			// go, not just emoji; also the U+2600 to U+27BF symbol block, variation selector 16
			// and the zero-width joiner. A null text throws.
			if (char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || c == '\uFE0F' || c == '\u200D')
			{
				continue;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	public static bool CustomStartsWith(string text, string prefix)
	{
		// Ordinal, so the result never depends on the device culture.
		return text.StartsWith(prefix, StringComparison.Ordinal);
	}

	public static bool CustomEndsWith(string text, string suffix)
	{
		return text.EndsWith(suffix, StringComparison.Ordinal);
	}

	public static string GetBase64Sha256Hash(string text)
	{
		return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
	}

	// gzip bytes to a UTF-8 string
	public static string Unzip(byte[] bytes)
	{
		using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
		using (var reader = new StreamReader(gzip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	// price after a discount of dcRate percent
	public static float GetDCPrice(float price, float dcRate)
	{
		// Example: price 1000 at dcRate 15 gives 850. Mathf.Round sends halves to the even number,
		// so price 5 at 50 gives 2.
		return Mathf.Round(price * (100f - dcRate) / 100f);
	}

	public static bool IsListEqual<T>(List<T> a, List<T> b)
	{
		// A null list counts as empty, so null equals an empty list.
		int countA = (a == null) ? 0 : a.Count;
		int countB = (b == null) ? 0 : b.Count;
		if (countA != countB)
		{
			return false;
		}
		for (int i = 0; i < countA; i++)
		{
			if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
			{
				return false;
			}
		}
		return true;
	}

	// Grows the list to size with fill; with shrink, also cuts it down to size.
	public static void EnsureArraySize<T>(List<T> list, int size, bool shrink, T fill)
	{
		// For a reference type every added slot holds the same fill object; EnsureObjectArraySize
		// gives each slot its own.
		while (list.Count < size)
		{
			list.Add(fill);
		}
		if (shrink && list.Count > size)
		{
			list.RemoveRange(size, list.Count - size);
		}
	}

	// Grows the list to size with new objects; with shrink, also cuts it down to size.
	public static void EnsureObjectArraySize<T>(List<T> list, int size, bool shrink) where T : new()
	{
		while (list.Count < size)
		{
			list.Add(new T());
		}
		if (shrink && list.Count > size)
		{
			list.RemoveRange(size, list.Count - size);
		}
	}

	// cubic Bezier through control points a, b, c, d at t in [0, 1]
	public static Vector2 GetInterpolationByBezier(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
	{
		float u = 1f - t;
		// The curve starts at a (t 0) and ends at d (t 1); b and c pull it but are not passed
		// through.
		return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
	}

	#endregion

	#region transforms

	// keeps the child's local position, rotation and scale under the new parent
	public static void SetParentPreservingLocalTransform(Transform child, Transform parent)
	{
		// Keeping local values means the world position changes with the new parent.
		child.SetParent(parent, false);
	}

	// keeps the child where it is in the world
	public static void SetParentNoPreservingLocalTransform(Transform child, Transform parent)
	{
		child.SetParent(parent, true);
	}

	// shows or hides a background's particle effects
	public static void SetShowBgEffect(GameObject bg, bool show)
	{
		// Inactive children are included so hidden effects can be shown again. This toggles the
		// whole GameObject, not just the particle system.
		foreach (var ps in bg.GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.gameObject.SetActive(show);
		}
	}

	#endregion

	#region easing (t in [0, 1])

	public static float EasedInOutValue(float t)
	{
		// Smoothstep: 0, 0.5 and 1 map to themselves, with zero slope at both ends.
		return t * t * (3f - 2f * t);
	}

	public static float ExpoEaseIn(float t)
	{
		// Without the guard, t 0 would give 2^-10 (about 0.001), not 0.
		return (t <= 0f) ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
	}

	public static float ExpoEaseOut(float t)
	{
		// Without the guard, t 1 would give 1 - 2^-10, not 1.
		return (t >= 1f) ? 1f : 1f - Mathf.Pow(2f, -10f * t);
	}

	public static float ExponentialEaseInOut(float t)
	{
		if (t <= 0f || t >= 1f)
		{
			// Inputs outside the range come back as exactly 0 or 1.
			return Mathf.Clamp01(t);
		}
		return (t < 0.5f) ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
	}

	public static float EaseOutBounce(float t)
	{
		// n is d squared (2.75 * 2.75), so the first arc reaches 1 exactly at t = 1/d.
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
		{
			return n * t * t;
		}
		if (t < 2f / d)
		{
			t -= 1.5f / d;
			return n * t * t + 0.75f;
		}
		if (t < 2.5f / d)
		{
			t -= 2.25f / d;
			return n * t * t + 0.9375f;
		}
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	public static float EaseOutElastic(float t)
	{
		if (t <= 0f || t >= 1f)
		{
			return Mathf.Clamp01(t);
		}
		// Overshoots above 1 before settling at 1.
		return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
	}

	#endregion

	#region coroutines

	// Animates a value from 'from' to 'to' over duration seconds, calling onUpdate each frame;
	// ends early when stopCondition turns true, then calls onFinish.
	public static Coroutine RollUp(MonoBehaviour runner, float duration, float from, float to, Action<float> onUpdate, Func<bool> stopCondition = null, Func<float, float> easing = null, Action onFinish = null, Action onStart = null, bool realtime = true)
	{
		return runner.StartCoroutine(RollUpRoutine(duration, r => onUpdate(from + (to - from) * r), stopCondition, easing, onFinish, onStart, realtime));
	}

	public static Coroutine RollUp(MonoBehaviour runner, float duration, int from, int to, Action<int> onUpdate, Func<bool> stopCondition = null, Func<float, float> easing = null, Action onFinish = null, Action onStart = null, bool realtime = true)
	{
		// Math.Round sends halves to even: from 0 to 3 at r 0.5 gives 1.5, shown as 2.
		return runner.StartCoroutine(RollUpRoutine(duration, r => onUpdate((int)Math.Round(from + (to - from) * (double)r)), stopCondition, easing, onFinish, onStart, realtime));
	}

	public static Coroutine RollUp(MonoBehaviour runner, float duration, Vector3 from, Vector3 to, Action<Vector3> onUpdate, Func<bool> stopCondition = null, Func<float, float> easing = null, Action onFinish = null, Action onStart = null, bool realtime = true)
	{
		return runner.StartCoroutine(RollUpRoutine(duration, r => onUpdate(from + (to - from) * r), stopCondition, easing, onFinish, onStart, realtime));
	}

	public static Coroutine RollUp(MonoBehaviour runner, float duration, Color from, Color to, Action<Color> onUpdate, Func<bool> stopCondition = null, Func<float, float> easing = null, Action onFinish = null, Action onStart = null, bool realtime = true)
	{
		return runner.StartCoroutine(RollUpRoutine(duration, r => onUpdate(from + (to - from) * r), stopCondition, easing, onFinish, onStart, realtime));
	}

	private static IEnumerator RollUpRoutine(float duration, Action<float> apply, Func<bool> stopCondition, Func<float, float> easing, Action onFinish, Action onStart, bool realtime)
	{
		if (onStart != null)
		{
			onStart();
		}
		// The clock starts after onStart, so time spent in onStart is not counted.
		float start = realtime ? Time.unscaledTime : Time.time;
		// The stop test runs before each step, the first included; an already-true stop skips
		// every update but still calls onFinish.
		while (stopCondition == null || !stopCondition())
		{
			float elapsed = (realtime ? Time.unscaledTime : Time.time) - start;
			// A duration of zero or less jumps to the end value in a single step.
			float r = (duration > 0f) ? Mathf.Clamp01(elapsed / duration) : 1f;
			apply(easing != null ? easing(r) : r);
			// The raw ratio decides the end, so an easing that overshoots cannot stop the loop
			// early or keep it running.
			if (r >= 1f)
			{
				break;
			}
			yield return null;
		}
		if (onFinish != null)
		{
			onFinish();
		}
	}

	// Waits until signal() is true, then calls then.
	public static IEnumerator WaitForSignal(Func<bool> signal, Action then = null)
	{
		// If signal is already true, then runs at once without waiting a frame.
		while (!signal())
		{
			yield return null;
		}
		if (then != null)
		{
			then();
		}
	}

	public static IEnumerator WaitForOneFrame(Action action)
	{
		yield return null;
		action();
	}

	public static CustomYieldInstruction WaitForSecondsRealtime(float seconds)
	{
		return new UnityEngine.WaitForSecondsRealtime(seconds);
	}

	public static IEnumerator RunIfAsyncRequestDoneCorutine<T>(AsyncRequest<T> request, Action<T> then)
	{
		while (!request.isDone)
		{
			yield return null;
		}
		then(request.asset);
	}

	public static Coroutine RunIfAsyncRequestDone<T>(MonoBehaviour runner, AsyncRequest<T> request, Action<T> then)
	{
		return runner.StartCoroutine(RunIfAsyncRequestDoneCorutine(request, then));
	}

	#endregion

	#region downloads

	private static readonly HttpClient httpClient = new HttpClient();

	// downloaded image bytes by url, kept for requests that ask for the cache
	private static readonly Dictionary<string, byte[]> textureCache = new Dictionary<string, byte[]>();

	// GETs an image off the main thread; the request completes on the main thread with the texture, or null on failure.
	// An "assetBundle/{name}" url is that texture of the downloaded asset bundles (the appraisal tutorial's sample photos).
	public static AsyncRequest<Texture2D> DownloadTexture(string url, bool useCache = false)
	{
		var request = new AsyncRequest<Texture2D>();
		if (url != null && url.StartsWith("assetBundle/"))
		{
			request.Set(true, ABManager.LoadAsset<Texture2D>(url.Substring("assetBundle/".Length)));
			return request;
		}
		byte[] cached;
		// A cache hit completes before this method returns.
		if (useCache && textureCache.TryGetValue(url, out cached))
		{
			request.Set(true, ToTexture(cached));
			return request;
		}
		// Only the download runs off the main thread; the texture and the cache are handled in the
		// callback posted back to the main thread.
		Task.Run(async () =>
		{
			byte[] data = null;
			try
			{
				data = await httpClient.GetByteArrayAsync(url);
			}
			catch (Exception)
			{
				// a failed download completes with no texture
			}
			EngineLoop.Post(() =>
			{
				// Only successful downloads are cached, so a failed url is fetched again next
				// time.
				if (data != null && useCache)
				{
					textureCache[url] = data;
				}
				request.Set(true, (data == null) ? null : ToTexture(data));
			});
		});
		return request;
	}

	private static Texture2D ToTexture(byte[] data)
	{
		// The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
		var texture = new Texture2D(2, 2);
		return texture.LoadImage(data) ? texture : null;
	}

	#endregion
}
