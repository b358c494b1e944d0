using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx;

/// <summary>
/// Loads textures from bundled streaming assets, then the disk cache, then the web. Each key is
/// fetched once and the result is kept.
/// </summary>
public class TextureCache
{
	private string 												mCachePath;
	private string 												mStreamingAssetsPrefix;
	private Dictionary<string, AsyncSubject<Texture2D>>			mTextureCache = new Dictionary<string, AsyncSubject<Texture2D>>();
	private Dictionary<string, IDisposable>						mTextureProgress = new Dictionary<string, IDisposable>();
	private Dictionary<string, AsyncSubject<Sprite>>			mSpriteCache = new Dictionary<string, AsyncSubject<Sprite>>();

	public TextureCache(string cachePath)
	{
		mCachePath = cachePath;
		// Keys are appended to this prefix unchanged, so it ends without a slash.
		mStreamingAssetsPrefix = Application.streamingAssetsPath + "/" + cachePath;
	}
	
	public string GetCachePath(Uri uri)
	{
		string filename = (uri.Host + uri.PathAndQuery).TrimStart(new char[]{'/'});
		// Flattens host, path and query into one file name, e.g. "http://cdn/img/a/b.png" becomes
		// "cdn__img__a__b.png" in the temp cache folder.
		return Path.Combine(Application.temporaryCachePath, filename.Replace("/", "__"));
	}
	
	void WriteTextureToCache(Uri key, byte[] bytes)
	{
		if (bytes == null)
		{
			return;
		}
		
		// Overwrites any file already there.
		File.WriteAllBytes(GetCachePath(key), bytes);
	}
	
	IObservable<Texture2D> FetchTextureFromResources(Uri uri)
	{
		if (uri == null || string.IsNullOrEmpty(uri.AbsolutePath))
		{
			return Observable.Empty<Texture2D>();
		}
				
		string key = uri.AbsolutePath;
		string path = Utils.PathToFileUrl(mStreamingAssetsPrefix + key);

		// CatchIgnore throws away failed fetches
		return Observable.CatchIgnore(
			ObservableWWW.GetWWW(path)
				.SelectMany((WWW www) => {
					Texture2D tex = www.texture;
					if (tex == null) {
					    return Observable.Throw<Texture2D>(new Exception("requested file is not a valid texture: " + key));
					}
					
					return Observable.Return(tex);
				}));
	}
	
	IObservable<Texture2D> FetchTextureFromCache(Uri uri)
	{
		if (uri == null)
		{
			return Observable.Empty<Texture2D>();
		}
		
		string path = Utils.PathToFileUrl(GetCachePath(uri));

		// CatchIgnore throws away failed fetches
		return Observable.CatchIgnore(
			ObservableWWW.GetWWW(path)
				.SelectMany((WWW www) => {
					Texture2D tex = www.texture;
					if (tex == null) {
					    return Observable.Throw<Texture2D>(new Exception("requested file is not a valid texture: " + uri.ToString()));
					}
					
					return Observable.Return(tex);
				}));
	}
	
	IObservable<Texture2D> FetchTextureFromWeb(Uri uri, bool saveToCache = true)
	{
		// Only http and https go to the web; asset URIs stop here.
		if ((uri == null) || 
			((uri.Scheme != "http") && (uri.Scheme != "https")))
		{
			return Observable.Empty<Texture2D>();
		}
		
		// CatchIgnore throws away failed fetches
		return Observable.CatchIgnore(
			ObservableWWW.GetWWW(uri.AbsoluteUri)
				.SelectMany((WWW www) => {
					Texture2D tex = www.texture;
					if (tex == null) {
					    return Observable.Throw<Texture2D>(new Exception("requested URL is not a valid texture: " + uri.ToString()));
					}
					
					if (saveToCache)
					{
						// Raw downloaded bytes are cached, so the cache reader decodes them the
						// same way.
						WriteTextureToCache(uri, www.bytes);
					}
					
					return Observable.Return(tex);
				}));
	}
	
	public IObservable<Texture2D> GetTexture(string key)
	{
		// kept twice as long as it's typically accessed twice (once for rendering mat, once for button)
		AsyncSubject<Texture2D> cachedTexture;
		
		// create and cache texture if necessary
		if (!mTextureCache.TryGetValue(key, out cachedTexture))
		{
			cachedTexture = new AsyncSubject<Texture2D>();
			mTextureCache.Add(key, cachedTexture);
		}
		
		// fire off the fetch only if the end result isn't cached or currently being fetched
		IDisposable progress;
		// Fetches only when there is no result yet and no fetch in progress; a key whose fetch
		// failed is fetched again on the next call.
		if (!cachedTexture.IsCompleted && !mTextureProgress.TryGetValue(key, out progress))
		{
			bool finished = false;
			Action completeProgress = () => {
				finished = true;
				// remove in progress requests from progress cache
				if (progress != null)
				{
					// Called from both error and completion. If the fetch ends before Subscribe
					// returns, progress is still null and the Add below is skipped instead.
					mTextureProgress.Remove(key);
					progress = null;
				}
			};
			
			// local resource textures have no scheme, prepend asset:/// and they'll be treated the same way
			// i.e; all assets will come through uris
			string uriKey = key;
			if (!uriKey.Contains("://"))
			{
				uriKey = "asset:///" + uriKey.TrimStart(new char[]{'/'});
			}
			
			IObservable<Texture2D> fetcher;
			try
			{
				var uri = new Uri(uriKey);
				
				// Sources are tried in order, and FirstOrDefault stops at the first texture. If
				// none yields one, the default null is emitted and skipped below.
				fetcher = Observable.Concat(
					Observable.Concat(
						// To speed this up, you can always reference a plain path
						FetchTextureFromResources(uri),
						FetchTextureFromCache(uri)),
					FetchTextureFromWeb(uri, true))
					.FirstOrDefault();
			}
			catch (Exception e)
			{	
				// A malformed key is logged through the error path rather than thrown to the
				// caller.
				fetcher = Observable.Throw<Texture2D>(e);
			}
			
			progress = fetcher
				.Subscribe(
					(tex) => {
						// On failure the subject is never completed, so earlier subscribers keep
						// waiting.
						if (tex != null && !cachedTexture.IsCompleted)
						{
							cachedTexture.OnNext(tex);
							cachedTexture.OnCompleted();
						}
					}, 
					(err) => {
						Debug.LogException(err);
						
						// remove in progress requests from progress cache
						completeProgress();
					}, 
					() => {
						// remove in progress requests from progress cache
						completeProgress();
					});
			
			if (!finished)
				mTextureProgress.Add(key, progress);
		}
		
		return cachedTexture;
	}
	
	public IObservable<Sprite> GetSprite(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return Observable.Empty<Sprite>();
		}
		
		AsyncSubject<Sprite>	cachedSprite;
		
		if (!mSpriteCache.TryGetValue(key, out cachedSprite))
		{
			// The sprite is cached per key alongside the texture, so a key is never turned into a
			// sprite twice.
			cachedSprite = new AsyncSubject<Sprite>();
			mSpriteCache.Add(key, cachedSprite);
			
			IObservable<Texture2D> fetch = GetTexture(key);
			fetch.Select((tex) => {
				// Full-texture rect with a bottom-left pivot.
				return Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f, 0.0f));
			}).Subscribe(cachedSprite);
		}
		
		return cachedSprite;
	}
	
	public IObservable<Sprite> GetSprite(PlayerDataModels.StoreListing listing)
	{
		if (listing == null) {
			return Observable.Empty<Sprite>();
		}
		
		return GetSprite(listing.ImageUrl);
	}
	
	public void PrefetchStoreSprites(PlayerDataModels.Store store) {
		if ((store == null) ||
			(store.Listings == null)) {
			return;
		}
		
		foreach(PlayerDataModels.StoreListing listing in store.Listings) {
			// Listings with no image are skipped. This only warms the caches; results are not
			// awaited.
			if (!string.IsNullOrEmpty(listing.ImageUrl)) {
				GetSprite(listing);
			}
		}
	}
}
