/*
 * Coroutine helpers for web requests. DynPost and DynGet retry until a request succeeds and then
 * hand it to a callback. DynImage downloads textures through a static per-URL cache that all
 * callers share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class HttpLoad
{
	private struct ImageStr
	{
		public Texture2D img;
		public System.DateTime offtime;
	}


	/// <summary>
	/// Keyed by URL; each entry holds the texture and the time it was stored.
	/// </summary>
	static Dictionary<string, ImageStr> m_cache = new Dictionary<string, ImageStr>();

	public static IEnumerator DynPost(string __url, WWWForm __data, System.Action<UnityWebRequest> __action = null)
	{
		var _request = UnityWebRequest.Post(__url, __data);
		yield return _request.SendWebRequest();
		// Retries every second with a fresh request and no attempt limit, so the coroutine ends
		// only after a response with no HTTP or network error.
		while(_request.isHttpError || _request.isNetworkError)
		{
			yield return new WaitForSeconds(1);
			_request.Dispose();
			_request = UnityWebRequest.Post(__url, __data);
			yield return _request.SendWebRequest();
		}

		// The request is disposed right after the callback, so the callback must read what it
		// needs before returning.
		if(__action != null)
			__action(_request);
		_request.Dispose();
	}

	public static IEnumerator DynGet(string __url, System.Action<UnityWebRequest> __action = null)
	{
		var _request = UnityWebRequest.Get(__url);
		yield return _request.SendWebRequest();
		while(_request.isHttpError || _request.isNetworkError)
		{
			yield return new WaitForSeconds(1);
			_request.Dispose();
			_request = UnityWebRequest.Get(__url);
			yield return _request.SendWebRequest();
		}

		if(__action != null)
			__action(_request);
		_request.Dispose();
	}

	/// <summary>
	/// Loads an image, using the cache while it is fresh.
	/// </summary>
	/// <param name="__url">Image URL.</param>
	/// <param name="__action">Called with the loaded texture.</param>
	/// <param name="__cacheTime">Cache time, second</param>
	public static IEnumerator DynImage(string __url, System.Action<Texture> __action = null, int __cacheTime = 60 * 60)
	{
		bool _iscache = false;
		if(m_cache.ContainsKey(__url))
		{
			var _val = m_cache[__url];
			// Age is rounded to whole seconds. At the default 3600, an entry stored 3599.6 s ago
			// rounds to 3600 and is still used.
			if(System.Convert.ToInt32((System.DateTime.Now - _val.offtime).TotalSeconds) <= __cacheTime)
			{
				if(__action != null)
					__action(_val.img);
				_iscache = true;
			}
			else
			{
				// A stale entry is dropped and the image is fetched again.
				m_cache.Remove(__url);
			}
		}
 

        if(!_iscache)
		{
			var _request = new UnityWebRequest(__url);
            DownloadHandlerTexture _textrue = new DownloadHandlerTexture(true);
            _request.downloadHandler = _textrue;
            yield return _request.SendWebRequest();
			// On failure the callback is not called and nothing is cached.
			if(!_request.isHttpError && !_request.isNetworkError)
			{
				var _newimg = new ImageStr();
				_newimg.img = _textrue.texture;
				_newimg.offtime = System.DateTime.Now;

				if(__action != null)
					__action(_textrue.texture);
				// Another coroutine may have cached the same URL during the download; the entry
				// stored first is kept.
				if(!m_cache.ContainsKey(__url))
					m_cache.Add(__url, _newimg);
			}
			_request.Dispose();
		}
        
	}
}
