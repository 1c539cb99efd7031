// Stand-in for the maker's "Crunchy" analytics collector: POST /evt/{type}?{query}, checked by X-Crunchy-Auth, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Servers {
  public sealed class CrunchyCollector : IDisposable {
    // query and form keep the last value when a key repeats.
    public sealed record Event(
      string type, Dictionary<string, string> query, string rawQuery, Dictionary<string, string> form, bool authOk
    );

    readonly byte[] hmacKey;
    readonly HttpListener listener = new();
    readonly List<Event> recorded = new();
    int m_FailRequests;

    public string url { get; }
    // Every /evt/ request that got past failRequests, the badly signed ones too (authOk = false).
    public IReadOnlyList<Event> events { get { lock (recorded) return recorded.ToArray(); } }
    // The next this-many POST /evt/ requests answer 500 "error" and are not recorded.
    public int failRequests { get { lock (recorded) return m_FailRequests; } set { lock (recorded) m_FailRequests = value; } }

    public CrunchyCollector(byte[] hmacKey) {
      this.hmacKey = hmacKey;
      url = LocalServer.start(listener, serve);
    }

    async Task serve() {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
        try { handle(ctx); } catch (Exception) { ctx.Response.Abort(); }
      }
    }

    void handle(HttpListenerContext ctx) {
      var raw = ctx.Request.RawUrl ?? "";
      var q = raw.IndexOf('?');
      var path = q < 0 ? raw : raw[..q];
      var rawQuery = q < 0 ? "" : raw[(q + 1)..];
      if (ctx.Request.HttpMethod != "POST" || !path.StartsWith("/evt/")) { answer(ctx, 404, "not found"); return; }
      bool fail;
      lock (recorded) { fail = m_FailRequests > 0; if (fail) m_FailRequests--; }
      if (fail) { answer(ctx, 500, "error"); return; }

      var query = LocalServer.decode(rawQuery);
      string body;
      using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
      var expected = sign($"{query.GetValueOrDefault("crunchy_ver")};{rawQuery};salt={query.GetValueOrDefault("app")}");
      var authOk = ctx.Request.Headers["X-Crunchy-Auth"] == expected;
      lock (recorded) recorded.Add(new Event(Uri.UnescapeDataString(path["/evt/".Length..]), query, rawQuery, LocalServer.decode(body), authOk));
      if (authOk) answer(ctx, 200, "OK"); else answer(ctx, 403, "bad auth");
    }

    string sign(string text) {
      var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
      return Convert.ToHexStringLower(HMACMD5.HashData(hmacKey, Encoding.UTF8.GetBytes(base64)));
    }

    static void answer(HttpListenerContext ctx, int status, string body) {
      var bytes = Encoding.UTF8.GetBytes(body);
      ctx.Response.StatusCode = status;
      ctx.Response.ContentType = "text/plain; charset=utf-8";
      ctx.Response.ContentLength64 = bytes.Length;
      ctx.Response.OutputStream.Write(bytes);
      ctx.Response.Close();
    }

    public void Dispose() => listener.Close();
  }
}
