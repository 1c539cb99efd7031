// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through the WWW stand-in, completing on the engine's frames.
using System.Collections.Generic;

namespace UnityEngine.Networking {
  public class DownloadHandler {
    readonly WWW www;
    internal DownloadHandler(WWW www) { this.www = www; }
    public string text => www == null ? null : www.text;
  }

  public class UnityWebRequestAsyncOperation : CustomYieldInstruction {
    readonly UnityWebRequest request;
    internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
    public override bool keepWaiting => !request.isDone;
  }

  public class UnityWebRequest : System.IDisposable {
    readonly byte[] data;
    readonly Dictionary<string, string> headers;
    WWW www;

    public string url { get; }
    public string method { get; }

    UnityWebRequest(string url, string method, byte[] data, Dictionary<string, string> headers) {
      this.url = url;
      this.method = method;
      this.data = data;
      this.headers = headers;
    }

    public static UnityWebRequest Post(string uri, WWWForm formData) =>
      new UnityWebRequest(uri, "POST", formData.data, formData.headers);

    /// <summary>
    /// In this stub a second call starts another request and drops the first, whereas Unity throws
    /// because a UnityWebRequest can be sent only once.
    /// </summary>
    public UnityWebRequestAsyncOperation SendWebRequest() {
      www = new WWW(url, data, headers);
      return new UnityWebRequestAsyncOperation(this);
    }

    public bool isDone => www != null && www.isDone;
    public DownloadHandler downloadHandler => new DownloadHandler(www);
    // The HTTP status, 0 when no answer came.
    public long responseCode =>
      www != null && www.responseHeaders.TryGetValue("STATUS", out var s) ? long.Parse(s.Split(' ')[1]) : 0;
    public bool isNetworkError => isDone && www.error != null && responseCode == 0;
    public bool isHttpError => responseCode >= 400;
    public string error => www?.error;

    public void Dispose() => www?.Dispose();
  }
}
