// Stand-in for Unity's legacy WWW and WWWForm: real HTTP through HttpClient, completing on the engine's frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
  public class WWWForm {
    readonly List<(string name, string value)> m_Fields = new();

    public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, value ?? ""));

    public Dictionary<string, string> headers => new() { ["Content-Type"] = "application/x-www-form-urlencoded" };
    public byte[] data => Encoding.ASCII.GetBytes(string.Join("&",
      m_Fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(f.value))));
  }

  // The request runs on a background task; its results show only when a frame (EngineHost.frame) polls it.
  public class WWW : CustomYieldInstruction, IDisposable {
    sealed record Result(byte[] bytes, string error, Dictionary<string, string> headers);

    static readonly HttpClient s_Client = new();
    static readonly List<WWW> s_Pending = new();

    readonly CancellationTokenSource m_Cancel = new();
    readonly Task<Result> m_Task;
    Result m_Result;

    public WWW(string url) : this(url, null, null) {}
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
      this.url = url;
      var sent = headers?.ToArray() ?? Array.Empty<KeyValuePair<string, string>>();
      var uri = new Uri(url);
      // Unity's WWW never does this remapping: when the host is a key of EngineHost.servers, the
      // request goes to that server with the same path and query.
      var to = EngineHost.servers.TryGetValue(uri.Host, out var server) ? server.TrimEnd('/') + uri.PathAndQuery : url;
      m_Task = Task.Run(() => send(to, postData, sent, m_Cancel.Token));
      s_Pending.Add(this);
    }

    static async Task<Result> send(string url, byte[] postData, KeyValuePair<string, string>[] headers, CancellationToken ct) {
      try {
        using var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
        if (postData != null) request.Content = new ByteArrayContent(postData);
        foreach (var h in headers)
          if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null) {
            request.Content.Headers.Remove(h.Key);
            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
          }
        using var response = await s_Client.SendAsync(request, ct);
        var bytes = await response.Content.ReadAsByteArrayAsync(ct);
        var reason = response.ReasonPhrase ?? response.StatusCode.ToString();
        var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
          ["STATUS"] = $"HTTP/{response.Version.Major}.{response.Version.Minor} {(int)response.StatusCode} {reason}"
        };
        foreach (var h in response.Headers.Concat(response.Content.Headers)) received[h.Key] = string.Join(", ", h.Value);
        return new Result(bytes, response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {reason}", received);
      } catch (Exception e) {
        return new Result(Array.Empty<byte>(), e.Message, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
      }
    }

    // Called once a frame by EngineHost.frame, on the main thread.
    internal static void poll() {
      foreach (var w in s_Pending.ToArray())
        if (w.m_Task.IsCompleted) { w.m_Result = w.m_Task.Result; s_Pending.Remove(w); }
    }
    internal static void clear() { foreach (var w in s_Pending) w.m_Cancel.Cancel(); s_Pending.Clear(); }

    public string url { get; }
    public bool isDone => m_Result != null;
    public byte[] bytes => m_Result?.bytes ?? Array.Empty<byte>();
    public string text => Encoding.UTF8.GetString(bytes);
    public string error => m_Result?.error;
    public Dictionary<string, string> responseHeaders => m_Result?.headers ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public override bool keepWaiting => !isDone;

    public void Dispose() => m_Cancel.Cancel();
  }
}
