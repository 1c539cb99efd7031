// Stand-in for the maker's config server: GET /{path}?{query} answers config JSON from a folder, with X-Organization and X-IP-Geocode, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Servers {
  // Which file answers: the config fetcher asks for {url}{path}?game=..&app-ver=..&cfg-ver=..&build=..&t=..&segment=..
  // (and device-country, age, game-variant when it has them); the xpromo fetch sends no query. A request answers
  //   <folder>/<game>/<path>  when the query has `game` and that file exists,
  //   <folder>/<path>         otherwise,
  // and 404 "not found" when neither exists. So give each config its own URL path, e.g. {url}configs-v2/game.json
  // and {url}configs-v2/obrovia.json, and put per-game overrides under a folder named by the game's short name.
  public sealed class ConfigServer : IDisposable {
    // path is without the leading '/' and unescaped; query keeps the last value when a key repeats.
    public sealed record Request(string path, string rawQuery, Dictionary<string, string> query);

    readonly HttpListener listener = new();
    readonly List<Request> recorded = new();
    readonly object settingsLock = new();
    TimeSpan m_Delay = TimeSpan.Zero;
    int? m_ErrorStatus;
    bool m_SendOrganizationHeader = true;
    string m_IpGeocode = "US";

    public string folder { get; }
    // Ends with '/'.
    public string url { get; }
    // Every GET, the ones answered with an error too.
    public IReadOnlyList<Request> requests { get { lock (recorded) return recorded.ToArray(); } }

    // Each answer waits this long before it is sent.
    public TimeSpan delay { get { lock (settingsLock) return m_Delay; } set { lock (settingsLock) m_Delay = value; } }
    // When set, every request answers this status with the body "error".
    public int? errorStatus { get { lock (settingsLock) return m_ErrorStatus; } set { lock (settingsLock) m_ErrorStatus = value; } }
    // Sends "X-Organization: BelteLor" when true.
    public bool sendOrganizationHeader {
      get { lock (settingsLock) return m_SendOrganizationHeader; } set { lock (settingsLock) m_SendOrganizationHeader = value; }
    }
    // The country code sent as X-IP-Geocode; null leaves the header out.
    public string ipGeocode { get { lock (settingsLock) return m_IpGeocode; } set { lock (settingsLock) m_IpGeocode = value; } }

    public ConfigServer(string folder) {
      this.folder = Path.GetFullPath(folder);
      url = LocalServer.start(listener, serve);
    }

    async Task serve() {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
        _ = Task.Run(async () => {
          try { await handle(ctx); } catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) {} }
        });
      }
    }

    async Task handle(HttpListenerContext ctx) {
      var raw = ctx.Request.RawUrl ?? "";
      var q = raw.IndexOf('?');
      var path = Uri.UnescapeDataString(q < 0 ? raw : raw[..q]).TrimStart('/');
      var rawQuery = q < 0 ? "" : raw[(q + 1)..];
      var query = LocalServer.decode(rawQuery);
      TimeSpan delay; int? errorStatus; bool sendOrganization; string geocode;
      lock (settingsLock) { delay = m_Delay; errorStatus = m_ErrorStatus; sendOrganization = m_SendOrganizationHeader; geocode = m_IpGeocode; }

      if (ctx.Request.HttpMethod != "GET") { answer(ctx, 405, "text/plain", "method not allowed", false, null); return; }
      lock (recorded) recorded.Add(new Request(path, rawQuery, query));
      if (delay > TimeSpan.Zero) await Task.Delay(delay);
      if (errorStatus is int status) { answer(ctx, status, "text/plain", "error", sendOrganization, geocode); return; }

      var file = fileFor(path, query.GetValueOrDefault("game"));
      if (file == null) answer(ctx, 404, "text/plain", "not found", sendOrganization, geocode);
      else answer(ctx, 200, "application/json", File.ReadAllText(file), sendOrganization, geocode);
    }

    string fileFor(string path, string game) {
      if (!string.IsNullOrEmpty(game)) {
        var perGame = Path.Combine(folder, game, path);
        if (File.Exists(perGame)) return perGame;
      }
      var common = Path.Combine(folder, path);
      return File.Exists(common) ? common : null;
    }

    static void answer(HttpListenerContext ctx, int status, string contentType, string body, bool sendOrganization, string geocode) {
      var bytes = Encoding.UTF8.GetBytes(body);
      ctx.Response.StatusCode = status;
      ctx.Response.ContentType = $"{contentType}; charset=utf-8";
      if (sendOrganization) ctx.Response.Headers["X-Organization"] = "BelteLor";
      if (geocode != null) ctx.Response.Headers["X-IP-Geocode"] = geocode;
      ctx.Response.ContentLength64 = bytes.Length;
      ctx.Response.OutputStream.Write(bytes);
      ctx.Response.Close();
    }

    public void Dispose() => listener.Close();
  }
}
