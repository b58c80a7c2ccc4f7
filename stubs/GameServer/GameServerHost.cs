// Stand-in for the game's REST server (/api/Players/...) and for OK's REST API (/fb.do); the real
// services are not reachable here. Answers with the JSON shapes the client parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer;

public sealed class GameServerHost : IAsyncDisposable, IDisposable
{
    const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
    static readonly JsonSerializerOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] Content = { "Experience", "Inventory", "InventoryMenu", "ItemShopping", "Achievements", "Actions", "NPC", "QuestPrize", "Quests", "Games" };

    readonly WebApplication _app;
    bool _stopped;

    public ServerStore Store { get; }
    public int Port { get; }
    public string BaseUrl => "http://127.0.0.1:" + Port;
    public string PlayersUrl => BaseUrl + "/api/Players";

    GameServerHost(WebApplication app, ServerStore store)
    {
        _app = app;
        Store = store;
        string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        Port = new Uri(address).Port;
    }

    /// <summary>Starts listening on 127.0.0.1 (port 0: a free port) and returns once it accepts requests.</summary>
    public static GameServerHost Start(int port = 0)
    {
        var store = new ServerStore();
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        WebApplication app = builder.Build();
        Map(app, store);
        app.StartAsync().GetAwaiter().GetResult();
        return new GameServerHost(app, store);
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public void Stop() => DisposeAsync().AsTask().GetAwaiter().GetResult();
    public void Dispose() => Stop();

    public async ValueTask DisposeAsync()
    {
        if (_stopped)
            return;
        _stopped = true;
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    static void Map(WebApplication app, ServerStore store)
    {
        app.Use(async (ctx, next) =>
        {
            await next();
            Console.WriteLine($"[GameServer] {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
        });

        const string P = "/api/Players/";
        foreach (string name in Content)
        {
            string json = store.Data[name].ToJsonString(JsonOpts);
            app.MapGet(P + "Get" + name, () => Results.Text(json, "application/json"));
        }

        app.MapGet(P + "GetServerTime", () => Results.Text(((int)DateTime.Now.TimeOfDay.TotalSeconds).ToString(CultureInfo.InvariantCulture), "application/json"));

        app.MapGet(P + "GetOrCreatePlayer/{id?}", (string id, HttpRequest r) =>
        {
            if (string.IsNullOrEmpty(id))
                return Results.BadRequest();
            store.GetOrCreate(id);
            // The OK client reads these two dates as OLE Automation dates; every other caller as ISO text.
            object ClientDate(DateTime d) => r.Query["platform"] == "ok" ? d.ToOADate() : d.ToString(DateFormat, CultureInfo.InvariantCulture);
            return Json(store.Read(id, p => new
            {
                p.ExperienceScore, p.Level, p.Health, p.HealthMax,
                FortuneDate = p.FortuneDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                GameDate = ClientDate(p.GameDate),
                CurrentServerDate = ClientDate(DateTime.Now),
                p.VolumeMusic, p.VolumeSound, p.MapXPosition, p.FirstLoad
            }));
        });

        app.MapGet(P + "GetPlayerInventory", (HttpRequest r) => Json(store.Read(VKId(r), p =>
            p.Inventory.Select(i => new { InventoryId = i.Key, Quantity = i.Value }).ToList(), new())));
        app.MapGet(P + "GetPlayerInventoryMenu", (HttpRequest r) => Json(store.Read(VKId(r), p =>
            p.Menu.OrderBy(m => m.Key).Select(m => new
            {
                InventoryMenuId = m.Key, m.Value.InventoryId,
                PotionDate = m.Value.PotionDate?.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) ?? "",
                m.Value.Value
            }).ToList<object>(), new())));
        app.MapGet(P + "GetQuestPlayer", (HttpRequest r) => Json(store.Read(VKId(r), p =>
            p.Quests.OrderBy(q => q.Key).Select(q => new { QuestId = q.Key, q.Value.Complete, q.Value.IsActive, q.Value.Next }).ToList<object>(), new())));
        app.MapGet(P + "GetGamePlayer", (HttpRequest r) => Json(store.Read(VKId(r), p =>
            p.Games.OrderBy(g => g.Key).Select(g => new { GameId = g.Key, g.Value.Enable, g.Value.Done, g.Value.IsBack, g.Value.Stars, g.Value.Score }).ToList<object>(), new())));
        app.MapGet(P + "GetPlayerAchievement", (HttpRequest r) => Json(store.Read(VKId(r), p =>
            p.Achievements.OrderBy(a => a.Value.Id).Select(a => new { a.Value.Id, a.Value.Quantity, AchievementId = a.Key, a.Value.Done }).ToList<object>(), new())));
        app.MapGet(P + "GetPlayerRequest", (HttpRequest r) => Json(store.GetRequests(VKId(r))
            .Select(q => new { q.Id, q.Done, q.PlayerId, q.PlayerRequestId, q.Type })));

        app.MapGet(P + "GetAllGameTopPlayer", () => Json(store.PlayerIds
            .SelectMany(id => store.Read(id, p => p.Games.Select(g => new { Player = id, GameId = g.Key, g.Value.Score }).ToList()))
            .OrderBy(t => t.GameId).ThenByDescending(t => t.Score)));
        app.MapGet(P + "GetLevelTopPlayers", (HttpRequest r) => Json(VKId(r).Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct()
            .Where(store.Exists).Select(id => new { Player = id, Level = store.Read(id, p => p.Level) })));

        app.MapGet(P + "GetOrderHistory", (HttpRequest r) =>
        {
            int.TryParse(r.Query["orderId"], out int orderId);
            OrderRecord o = store.GetOrder(r.Query["userVKId"].ToString(), orderId);
            if (o == null)
                return Results.Text("null", "application/json");
            object user = long.TryParse(o.UserVKId, out long n) ? n : o.UserVKId;
            return Json(new { o.Id, o.ItemId, UserVKId = user, o.OrderId, o.Status, Date = o.Date.ToString(DateFormat, CultureInfo.InvariantCulture), o.IsPicked });
        });

        app.MapPost(P + "UpdateOrderShopping", (HttpRequest r) =>
            int.TryParse(r.Query["id"], out int id) && store.PickOrder(id) ? Results.Ok() : Results.NotFound());

        MapForm(app, P + "UpdatePlayer/{id?}", (f, r) =>
        {
            string id = (string)r.RouteValues["id"];
            if (string.IsNullOrEmpty(id))
                return false;
            store.Edit(id, p =>
            {
                if (f.ContainsKey("ExperienceScore")) p.ExperienceScore = Int(f["ExperienceScore"]);
                if (f.ContainsKey("Level")) p.Level = Int(f["Level"]);
                if (f.ContainsKey("Health")) p.Health = Int(f["Health"]);
                if (f.ContainsKey("HealthMax")) p.HealthMax = Int(f["HealthMax"]);
                if (f.ContainsKey("FortuneDate")) p.FortuneDate = Date(f["FortuneDate"]);
                if (f.ContainsKey("GameDate")) p.GameDate = Date(f["GameDate"]);
                if (f.ContainsKey("VolumeMusic")) p.VolumeMusic = Float(f["VolumeMusic"]);
                if (f.ContainsKey("VolumeSound")) p.VolumeSound = Float(f["VolumeSound"]);
                if (f.ContainsKey("MapXPosition")) p.MapXPosition = Float(f["MapXPosition"]);
                if (f.ContainsKey("FirstLoad")) p.FirstLoad = Bool(f["FirstLoad"]);
            });
            return true;
        });
        MapForm(app, P + "UpdateQuest", (f, r) => Edit(store, f, p => p.Quests[Int(f["QuestId"])] =
            new QuestState { Complete = Bool(f["Complete"]), IsActive = Bool(f["IsActive"]), Next = Bool(f["Next"]) }));
        MapForm(app, P + "UpdateGame", (f, r) => Edit(store, f, p => p.Games[Int(f["GameId"])] = new GameState
        {
            Enable = Bool(f["Enable"]), Done = Bool(f["Done"]), IsBack = Bool(f["IsBack"]), Stars = Int(f["Stars"]), Score = Int(f["Score"])
        }));
        MapForm(app, P + "UpdateInvObj", (f, r) => Edit(store, f, p => p.Inventory[Int(f["InventoryId"])] = Int(f["Quantity"])));
        MapForm(app, P + "UpdateInvMenu", (f, r) => Edit(store, f, p =>
        {
            int slot = Int(f["InventoryMenuId"]);
            if (string.IsNullOrEmpty(f["InventoryId"]))
                p.Menu.Remove(slot);
            else
                p.Menu[slot] = new MenuSlot
                {
                    InventoryId = Int(f["InventoryId"]),
                    PotionDate = string.IsNullOrEmpty(f["PotionDate"]) ? null : Date(f["PotionDate"]),
                    Value = Float(f["Value"])
                };
        }));
        MapForm(app, P + "UpdatePlayerRequest", (f, r) =>
        {
            if (string.IsNullOrEmpty(f["PlayerId"]) || string.IsNullOrEmpty(f["PlayerRequestId"]))
                return false;
            store.SaveRequest(f["PlayerId"], f["PlayerRequestId"], f["Type"], Bool(f["Done"]));
            return true;
        });
        MapForm(app, P + "DeletePlayerRequest", (f, r) =>
        {
            store.DeleteRequest(f["PlayerId"], f["PlayerRequestId"], f["Type"]);
            return true;
        });
        MapForm(app, P + "UpdatePlayerAchievement", (f, r) =>
        {
            if (string.IsNullOrEmpty(f["VKId"]))
                return false;
            store.SaveAchievement(f["VKId"], Int(f["AchievementId"]), Int(f["Quantity"]), Bool(f["Done"]));
            return true;
        });

        // Every photo answers with an empty body, whereas real photo links serve image data.
        app.MapGet("/photo/{name}", () => Results.Bytes(Array.Empty<byte>(), "image/png"));
        app.MapGet("/fb.do", (HttpRequest r) => OkApi(r, store.Social["ok"]));
    }

    // A form POST whose handler stores it; false (or an unreadable form) answers 400. A missing
    // field reads as null.
    static void MapForm(WebApplication app, string pattern, Func<IFormCollection, HttpRequest, bool> handle)
    {
        app.MapPost(pattern, async (HttpRequest r) =>
        {
            if (!r.HasFormContentType)
                return Results.BadRequest();
            IFormCollection f = await r.ReadFormAsync();
            try
            {
                return handle(f, r) ? Results.Ok() : Results.BadRequest();
            }
            catch (FormatException)
            {
                return Results.BadRequest();
            }
        });
    }

    static bool Edit(ServerStore store, IFormCollection f, Action<StoredPlayer> edit)
    {
        string id = f["VKId"];
        if (string.IsNullOrEmpty(id))
            return false;
        store.Edit(id, edit);
        return true;
    }

    static string VKId(HttpRequest r) => r.Query["VKId"].ToString();
    static IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o, JsonOpts), "application/json");

    static bool Bool(string s) => s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
    static int Int(string s) => string.IsNullOrEmpty(s) ? 0 : int.Parse(s, NumberStyles.Integer, CultureInfo.CurrentCulture);
    static DateTime Date(string s) => DateTime.Parse(s, CultureInfo.CurrentCulture);

    static float Float(string s) =>
        string.IsNullOrEmpty(s) ? 0 :
        float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out float v) ? v :
        float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    // OK's REST API: the app key, the session key and the signature must match social.json.
    static IResult OkApi(HttpRequest r, JsonNode ok)
    {
        var q = r.Query.ToDictionary(k => k.Key, k => k.Value.ToString());
        string Param(string key) => q.TryGetValue(key, out string v) ? v : "";
        if (Param("application_key") != (string)ok["application_key"])
            return OkError(101, "PARAM_API_KEY : Application key is invalid");
        if (Param("session_key") != (string)ok["session_key"])
            return OkError(102, "PARAM_SESSION_EXPIRED : Session expired");
        string signed = string.Concat(q.Where(k => k.Key != "sig").OrderBy(k => k.Key, StringComparer.Ordinal)
            .Select(k => k.Key + "=" + k.Value)) + (string)ok["session_secret_key"];
        string sig = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))).ToLowerInvariant();
        if (Param("sig") != sig)
            return OkError(104, "PARAM_SIGNATURE : Invalid signature");

        switch (Param("method"))
        {
            case "friends.getAppUsers":
                return Json(new { uids = ok["friends"].AsArray().Select(u => (string)u).ToArray() });
            case "users.getInfo":
                string origin = r.Scheme + "://" + r.Host + "/";
                var users = new[] { ok["me"] }.Concat(ok["users"].AsArray()).ToList();
                return Json(Param("uids").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct()
                    .Select(uid => users.Find(u => (string)u["uid"] == uid)).Where(u => u != null)
                    .Select(u => new
                    {
                        uid = (string)u["uid"], first_name = (string)u["first_name"], last_name = (string)u["last_name"],
                        pic50x50 = Absolute(origin, (string)u["pic50x50"]), pic128x128 = Absolute(origin, (string)u["pic128x128"])
                    }));
            default:
                return OkError(3, "METHOD : Method not found");
        }
    }

    static IResult OkError(int code, string message) =>
        Results.Text(JsonSerializer.Serialize(new { error_code = code, error_msg = message, error_data = (string)null }), "application/json", statusCode: 403);

    static string Absolute(string origin, string path) =>
        path.Contains("://") ? path : origin + path.TrimStart('/');
}
