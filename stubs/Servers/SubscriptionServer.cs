// Stand-in for the maker's subscription server: POST /check-v2 with the hashed account emails and purchase tokens, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Servers {
  public sealed class SubscriptionServer : IDisposable {
    // A request's form fields, each with all the values it was sent with.
    public sealed record Request(Dictionary<string, List<string>> form);

    readonly HttpListener listener = new();
    readonly List<Request> received = new();
    // SHA256 hex of an account's email → until when it is subscribed.
    readonly Dictionary<string, DateTimeOffset> subscribed = new();
    readonly HashSet<string> knownTokens = new();

    // The maker's host, which the host's network (EngineHost.servers) sends to this server.
    public const string host = "subscriptions-server.example";

    public string url { get; }
    public IReadOnlyList<Request> requests { get { lock (received) return received.ToArray(); } }

    public SubscriptionServer() {
      url = LocalServer.start(listener, serve);
    }

    public static string hashEmail(string email) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(email)));

    // The account is subscribed until the given time; until then, checks for it answer that time.
    public void subscribe(string email, DateTimeOffset until) { lock (received) subscribed[hashEmail(email)] = until; }

    async Task serve() {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
        try { handle(ctx); } catch (Exception) { ctx.Response.Abort(); }
      }
    }

    void handle(HttpListenerContext ctx) {
      if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url?.AbsolutePath != "/check-v2") { answer(ctx, 404, "not found"); return; }
      string body;
      using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
      var form = LocalServer.decodeAll(body);
      List<string> field(string key) => form.GetValueOrDefault(key) ?? new();
      lock (received) {
        received.Add(new Request(form));
        var untils = field("hashedEmails").Where(subscribed.ContainsKey).Select(h => subscribed[h]).ToArray();
        if (untils.Length == 0) { answer(ctx, 200, "{\"state\": null}"); return; }
        // Tokens seen for the first time with a subscribed account.
        var newSkus = field("purchaseToken").Select((token, i) => (token, sku: field("purchaseSku")[i]))
          .Where(t => knownTokens.Add(t.token)).Select(t => $"\"{t.sku}\"");
        answer(ctx, 200, $"{{\"state\": {{\"until\": {untils.Max().ToUnixTimeMilliseconds()}, \"purchaseSkusThatAreNew\": [{string.Join(", ", newSkus)}]}}}}");
      }
    }

    static void answer(HttpListenerContext ctx, int status, string body) {
      var bytes = Encoding.UTF8.GetBytes(body);
      ctx.Response.StatusCode = status;
      ctx.Response.ContentType = "application/json; charset=utf-8";
      ctx.Response.ContentLength64 = bytes.Length;
      ctx.Response.OutputStream.Write(bytes);
      ctx.Response.Close();
    }

    public void Dispose() => listener.Close();
  }
}
