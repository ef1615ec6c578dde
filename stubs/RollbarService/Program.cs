// Stand-in: the Rollbar service that the Rollbar package posts its items to. It takes the posts
// on http://127.0.0.1:<port>/api/1/item/, answers as the service does, and prints each item it
// receives: its access token, level, custom version and message body.
// Usage: RollbarService <port>; the Rollbar package posts to it when ROLLBAR_ENDPOINT is
// http://127.0.0.1:<port>/api/1/
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RollbarService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/api/1/item/");
            listener.Start();
            Console.WriteLine($"[rollbar] listening on http://127.0.0.1:{args[0]}/api/1/");
            while (true)
            {
                var context = listener.GetContext();
                JObject answer;
                try
                {
                    var item = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    var data = item["data"] ?? throw new JsonException("no data");
                    string uuid = Guid.NewGuid().ToString("N");
                    string token = context.Request.Headers["X-Rollbar-Access-Token"] ?? (string)item["access_token"];
                    // A message item holds the custom values beside its text; another item, in data.custom.
                    var message = data["body"]?["message"];
                    Console.WriteLine($"[rollbar] item {uuid} token={token} level={data["level"]} version={message?["version"] ?? data["custom"]?["version"]}");
                    Console.WriteLine("[rollbar] message " + (message?["body"] ?? data["body"]));
                    answer = new JObject { ["err"] = 0, ["result"] = new JObject { ["id"] = null, ["uuid"] = uuid } };
                }
                catch (JsonException e)
                {
                    context.Response.StatusCode = 400;
                    answer = new JObject { ["err"] = 1, ["message"] = "invalid item: " + e.Message };
                }
                byte[] reply = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
