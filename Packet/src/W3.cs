/*
 * The constructor builds and sends the request on a thread-pool task and posts the result back
 * through EngineLoop.Post. A coroutine waits on it until done is set. If the request fails, a
 * message box can be shown first. Then the request is sent again after three seconds, or it
 * finishes with empty text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

// A download to yield on: GET (or POST when postData is given) url; text is the body, empty on failure.
public class W3 : CustomYieldInstruction
{
	private const int RETRY_DELAY_MS = 3000;

	private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

	private readonly string url;
	private readonly byte[] postData;
	private readonly Dictionary<string, string> headers;
	private readonly bool noCache;
	private readonly bool retryOnError;
	private readonly bool showError;
	private readonly string errorStKeyPostfix;
	/// <summary>
	/// Set only in OnReply or AfterError, after EngineLoop.Post has handed the reply back.
	/// </summary>
	private bool done;

	public string text { get; private set; }

	// noCache: ask past caches; retryOnError: try again until it works; showError: show the errorStKeyPostfix box on a failure
	public W3(string url, byte[] postData, Dictionary<string, string> headers, bool noCache, bool retryOnError, bool showError, string errorStKeyPostfix)
	{
		this.url = url;
		this.postData = postData;
		this.headers = headers;
		this.noCache = noCache;
		this.retryOnError = retryOnError;
		this.showError = showError;
		this.errorStKeyPostfix = errorStKeyPostfix;
		// Starts empty, so a request that ends in failure leaves text as string.Empty.
		text = string.Empty;
		Request(0);
	}

	public override bool keepWaiting
	{
		get { return !done; }
	}

	private void Request(int delayMs)
	{
		// A new HttpRequestMessage is built on every attempt, because HttpClient sends a given
		// message only once.
		var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
		if (postData != null)
		{
			request.Content = new ByteArrayContent(postData);
		}
		if (headers != null)
		{
			foreach (var pair in headers)
			{
				request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
			}
		}
		if (noCache)
		{
			request.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
		}

		Task.Run(async () =>
		{
			// The delay is 0 on the first attempt and RETRY_DELAY_MS on each retry.
			await Task.Delay(delayMs);
			string body = null;
			try
			{
				using (HttpResponseMessage reply = await client.SendAsync(request))
				{
					// A status that is not a success status throws, so it is handled like a
					// network error and body stays null.
					reply.EnsureSuccessStatusCode();
					body = await reply.Content.ReadAsStringAsync();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("W3: " + url + ": " + e.Message);
			}
			EngineLoop.Post(() => OnReply(body));
		});
	}

	private void OnReply(string body)
	{
		if (body != null)
		{
			text = body;
			done = true;
			return;
		}
		if (showError && UI.instance != null)
		{
			// Retrying or finishing waits until the box is dismissed. Without a UI instance, no
			// box is shown.
			UI.ShowMessageBoxST(errorStKeyPostfix, null, false, null, b => AfterError());
		}
		else
		{
			AfterError();
		}
	}

	private void AfterError()
	{
		if (retryOnError)
		{
			// With retryOnError set, this repeats until a request succeeds.
			Request(RETRY_DELAY_MS);
		}
		else
		{
			done = true;
		}
	}
}
