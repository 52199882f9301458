// Stand-in for the game's REST backend and storage host: the routes ApiModel posts to under /api/ ("data" form
// field in, {"data":{"status":…}} out), the licence server's refusals, the files of the storage host, and the
// routes under /test/ that only tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Backend
{
    public partial class Reply
    {
        public int Code = 200;
        public JObject Body;
    }

    public class Request
    {
        public JObject Data;
        public string AccessToken;

        public int Int(string key) => Reply.ToInt(Data[key]);
        public string Str(string key) => Data[key]?.Type == JTokenType.Null ? null : (string)Data[key];
        public bool Bool(string key)
        {
            var token = Data[key];
            if (token == null || token.Type == JTokenType.Null) return false;
            if (token.Type == JTokenType.Boolean) return (bool)token;
            var text = (string)token;
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class BackendServer
    {
        // The licence server's answer to every licence, registration and login.
        public const string InvalidLicence = "Invalid licence";

        public static void Map(WebApplication app, Store store)
        {
            var routes = new Routes(store);

            app.MapPost("/api/{**route}", async (HttpContext http, string route) =>
            {
                var request = await ReadRequest(http);
                var handler = routes.Find(route);
                Reply reply;
                if (handler == null)
                {
                    reply = new Reply { Code = 404, Body = Reply.Envelope("error", "Unknown route " + route) };
                }
                else
                {
                    lock (store.Gate)
                    {
                        try { reply = handler(request); }
                        catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidCastException || e is ArgumentException)
                        {
                            reply = Reply.Error("Invalid request: " + e.Message);
                        }
                    }
                }
                Console.WriteLine($"[Servers] POST /api/{route} -> {reply.Code} {(string)reply.Body["data"]?["status"]}");
                return Results.Content(reply.Body.ToString(Formatting.None), "application/json", null, reply.Code);
            });

            app.MapPost("/test/{**route}", async (HttpContext http, string route) =>
            {
                var request = await ReadRequest(http);
                Reply reply;
                lock (store.Gate) reply = routes.Test(route, request);
                return Results.Content(reply.Body.ToString(Formatting.None), "application/json", null, reply.Code);
            });

            // Storage host: pictures the game uploaded, then the files of the storage folder.
            app.MapGet("/uploads/{**path}", (string path) =>
            {
                byte[] bytes;
                lock (store.Gate) store.Uploads.TryGetValue("uploads/" + path, out bytes);
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "image/jpeg");
            });

            Directory.CreateDirectory(store.StorageDir);
            var types = new FileExtensionContentTypeProvider();
            types.Mappings[".wav"] = "audio/wav";
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.GetFullPath(store.StorageDir)),
                RequestPath = "",
                ContentTypeProvider = types,
            });
        }

        private static async Task<Request> ReadRequest(HttpContext http)
        {
            string text = null;
            if (http.Request.HasFormContentType)
            {
                var form = await http.Request.ReadFormAsync();
                text = form["data"];
            }
            else
            {
                using var reader = new StreamReader(http.Request.Body);
                text = await reader.ReadToEndAsync();
            }

            JObject data;
            try { data = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text); }
            catch (JsonException) { data = new JObject(); }
            return new Request { Data = data, AccessToken = http.Request.Query["access_token"] };
        }
    }

    public partial class Reply
    {
        public static JObject Envelope(string status, string message, JObject payload = null)
        {
            var inner = new JObject { ["status"] = status, ["message"] = message };
            if (payload != null)
            {
                foreach (var property in payload.Properties()) inner[property.Name] = property.Value;
            }
            return new JObject { ["data"] = inner };
        }

        public static Reply Ok(string message, JObject payload = null) => new Reply { Body = Envelope("success", message, payload) };

        // A business error: HTTP 200 and status "error", the message being the term the game's callers compare.
        public static Reply Error(string message) => new Reply { Body = Envelope("error", message) };

        // The licence server's refusal: HTTP 403, which ApiModel hands to the caller's error callback.
        public static Reply Refuse(string message) => new Reply { Code = 403, Body = Envelope("error", message) };

        public static int ToInt(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return 0;
            if (token.Type == JTokenType.Integer) return (int)token;
            var text = ((string)token).Trim();
            return text.Length == 0 ? 0 : int.Parse(text);
        }
    }
}
