// The maker's servers' stand-ins listen here: an HttpListener on 127.0.0.1 at a free port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Servers {
  static class LocalServer {
    // Starts the listener and its serving loop; gives the server's base URL.
    public static string start(HttpListener listener, Func<Task> serve) {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      var url = $"http://127.0.0.1:{port}/";
      listener.Prefixes.Add(url);
      listener.Start();
      Task.Run(serve);
      return url;
    }

    // A query string or form body, each name with all its values.
    public static Dictionary<string, List<string>> decodeAll(string urlEncoded) {
      var result = new Dictionary<string, List<string>>();
      foreach (var pair in urlEncoded.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
        var eq = pair.IndexOf('=');
        var key = WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq]);
        (result.TryGetValue(key, out var values) ? values : result[key] = new()).Add(eq < 0 ? "" : WebUtility.UrlDecode(pair[(eq + 1)..]));
      }
      return result;
    }

    // Each name with its last value.
    public static Dictionary<string, string> decode(string urlEncoded) =>
      decodeAll(urlEncoded).ToDictionary(kv => kv.Key, kv => kv.Value[^1]);
  }
}
