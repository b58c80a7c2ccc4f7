// Stand-in helper (no third-party original): the social networks' data shared by the VK, OK and
// Google stand-ins, read from social.json beside this assembly; photo paths there are made
// absolute against the game server's origin.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class SocialData
{
    static JsonObject root;
    static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // The section of one network: "vk", "ok" or "google".
    public static JsonObject Get(string network)
    {
        root ??= JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "social.json"))).AsObject();
        return root[network].AsObject();
    }

    // A value as text, whether the file holds it as a string or a number.
    public static string Text(JsonNode node)
    {
        if (node == null)
            return "";
        return node is JsonValue v && v.TryGetValue(out string s) ? s : node.ToJsonString();
    }

    public static string PhotoUrl(string path)
    {
        if (string.IsNullOrEmpty(path) || path.Contains("://"))
            return path;
        string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        string origin = new Uri(string.IsNullOrEmpty(server) ? "http://127.0.0.1:49863/api/Players" : server).GetLeftPart(UriPartial.Authority);
        return origin + "/" + path.TrimStart('/');
    }

    public static string ToJson(JsonNode node)
    {
        return node.ToJsonString(Relaxed);
    }
}
