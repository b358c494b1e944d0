// Stand-in for UnityEngine.WWW: file:// URLs read the file at once, http(s) URLs are fetched with
// HttpClient; usable with `yield return` until done.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
  public class WWW : CustomYieldInstruction, IDisposable
  {
    static readonly HttpClient sClient = new HttpClient();

    // written before mDone is set; read only once mDone is seen
    byte[] mBytes;
    string mError;
    volatile bool mDone;
    CancellationTokenSource mCancel;

    public WWW(string url)
    {
      if (url == null) throw new ArgumentNullException("url");
      if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url);
      else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
      {
        mCancel = new CancellationTokenSource();
        Task.Run(() => Fetch(url, mCancel.Token));
      }
      else Finish(null, "Unsupported URL: " + url);
    }

    public bool isDone { get { return mDone; } }
    public override bool keepWaiting { get { return !mDone; } }

    /// <summary>null while loading and after a load that worked.</summary>
    public string error { get { return mDone ? mError : null; } }

    /// <summary>The data received (empty while loading or when nothing came).</summary>
    public byte[] bytes { get { return mDone && mBytes != null ? mBytes : new byte[0]; } }

    /// <summary>
    /// A new texture of the data on each call. As in Unity, data that is not an image still gives a
    /// texture (here the blank 2x2 one), never null.
    /// </summary>
    public Texture2D texture
    {
      get
      {
        var tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);
        return tex;
      }
    }

    /// <summary>Cancels a request still loading (its error becomes "aborted").</summary>
    public void Dispose()
    {
      if (mCancel != null && !mDone) mCancel.Cancel();
    }

    void Finish(byte[] data, string error)
    {
      mBytes = data;
      mError = error;
      mDone = true;
    }

    void ReadFile(string url)
    {
      string path = url.Substring("file://".Length);
      if (path.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) path = path.Substring("localhost".Length);
      path = Uri.UnescapeDataString(path);
      // file:///C:/x on Windows
      if (path.Length > 2 && path[0] == '/' && path[2] == ':' && char.IsLetter(path[1])) path = path.Substring(1);
      try
      {
        Finish(File.ReadAllBytes(path), null);
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
      {
        Finish(null, "Couldn't open file " + path);
      }
    }

    async Task Fetch(string url, CancellationToken cancel)
    {
      byte[] data = null;
      string error = null;
      try
      {
        using (HttpResponseMessage response = await sClient.GetAsync(url, cancel).ConfigureAwait(false))
        {
          data = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
          if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
      }
      catch (OperationCanceledException) when (cancel.IsCancellationRequested)
      {
        error = "aborted";
      }
      catch (Exception e)
      {
        error = e.Message;
      }
      Finish(data, error);
    }
  }
}
