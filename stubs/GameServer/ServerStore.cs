// Stand-in for the game server's database: players, progress, friend requests and orders kept in
// memory, game content read from data.json, social data from social.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer;

public sealed class StoredPlayer
{
    public string Id;
    public int ExperienceScore, Level, Health, HealthMax;
    public DateTime FortuneDate, GameDate;
    public float VolumeMusic, VolumeSound, MapXPosition;
    public bool FirstLoad;
    public Dictionary<int, int> Inventory = new();                 // InventoryId -> Quantity
    public Dictionary<int, MenuSlot> Menu = new();                 // InventoryMenuId -> slot
    public Dictionary<int, QuestState> Quests = new();             // QuestId -> state
    public Dictionary<int, GameState> Games = new();               // GameId -> state
    public Dictionary<int, AchievementState> Achievements = new(); // AchievementId -> progress
}

public sealed class MenuSlot { public int InventoryId; public DateTime? PotionDate; public float Value; }
public sealed class QuestState { public bool Complete, IsActive, Next; }
public sealed class GameState { public bool Enable, Done, IsBack; public int Stars, Score; }
public sealed class AchievementState { public int Id, Quantity; public bool Done; }
public sealed class PlayerRequestRecord { public int Id; public bool Done; public string PlayerId, PlayerRequestId, Type; }
public sealed class OrderRecord { public int Id, ItemId, OrderId; public string UserVKId, Status; public DateTime Date; public bool IsPicked; }

public sealed class ServerStore
{
    readonly object _lock = new();
    readonly Dictionary<string, StoredPlayer> _players = new();
    readonly List<PlayerRequestRecord> _requests = new();
    readonly List<OrderRecord> _orders = new();
    int _lastRequestId, _lastAchievementId, _lastOrderId;

    public JsonObject Data { get; }
    public JsonObject Social { get; }

    public ServerStore()
    {
        Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
        Social = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "social.json"))).AsObject();
    }

    public bool Exists(string id) { lock (_lock) return _players.ContainsKey(id); }

    public IReadOnlyList<string> PlayerIds { get { lock (_lock) return _players.Keys.ToList(); } }

    /// <summary>Finds the player or creates one with the NewPlayer defaults of data.json.</summary>
    public void GetOrCreate(string id)
    {
        lock (_lock)
        {
            if (_players.ContainsKey(id))
                return;
            JsonNode d = Data["NewPlayer"];
            var p = new StoredPlayer
            {
                Id = id,
                ExperienceScore = (int)d["ExperienceScore"],
                Level = (int)d["Level"],
                Health = (int)d["Health"],
                HealthMax = (int)d["HealthMax"],
                FortuneDate = DateTime.Parse((string)d["FortuneDate"], CultureInfo.InvariantCulture),
                GameDate = DateTime.Now,
                VolumeMusic = (float)d["VolumeMusic"],
                VolumeSound = (float)d["VolumeSound"],
                MapXPosition = (float)d["MapXPosition"],
                FirstLoad = (bool)d["FirstLoad"],
            };
            foreach (JsonNode item in d["Inventory"].AsArray())
                p.Inventory[(int)item["InventoryId"]] = (int)item["Quantity"];
            _players[id] = p;
        }
    }

    /// <summary>Reads from a stored player under the store's lock; a missing player gives `missing`.</summary>
    public T Read<T>(string id, Func<StoredPlayer, T> read, T missing = default)
    {
        lock (_lock) return id != null && _players.TryGetValue(id, out var p) ? read(p) : missing;
    }

    /// <summary>Changes a stored player under the store's lock, creating it first when missing.</summary>
    public void Edit(string id, Action<StoredPlayer> edit)
    {
        lock (_lock)
        {
            GetOrCreate(id);
            edit(_players[id]);
        }
    }

    public void SaveAchievement(string vkId, int achievementId, int quantity, bool done) => Edit(vkId, p =>
    {
        if (!p.Achievements.TryGetValue(achievementId, out var a))
            p.Achievements[achievementId] = a = new AchievementState { Id = ++_lastAchievementId };
        a.Quantity = quantity;
        a.Done = done;
    });

    public List<PlayerRequestRecord> GetRequests(string vkId)
    {
        lock (_lock)
            return _requests.Where(r => r.PlayerId == vkId || r.PlayerRequestId == vkId)
                .Select(r => new PlayerRequestRecord { Id = r.Id, Done = r.Done, PlayerId = r.PlayerId, PlayerRequestId = r.PlayerRequestId, Type = r.Type })
                .ToList();
    }

    public void SaveRequest(string playerId, string playerRequestId, string type, bool done)
    {
        lock (_lock)
        {
            var r = FindRequest(playerId, playerRequestId, type);
            if (r == null)
                _requests.Add(r = new PlayerRequestRecord { Id = ++_lastRequestId, PlayerId = playerId, PlayerRequestId = playerRequestId, Type = type });
            r.Done = done;
        }
    }

    public bool DeleteRequest(string playerId, string playerRequestId, string type)
    {
        lock (_lock) return _requests.Remove(FindRequest(playerId, playerRequestId, type));
    }

    PlayerRequestRecord FindRequest(string playerId, string playerRequestId, string type) =>
        _requests.Find(r => r.PlayerId == playerId && r.PlayerRequestId == playerRequestId && r.Type == type);

    /// <summary>Records a payment order, as the payment platform would tell the real server; only tests call it.</summary>
    public OrderRecord AddOrder(string userVKId, int orderId, int itemId, string status)
    {
        lock (_lock)
        {
            var o = new OrderRecord { Id = ++_lastOrderId, UserVKId = userVKId, OrderId = orderId, ItemId = itemId, Status = status, Date = DateTime.Now };
            _orders.Add(o);
            return Copy(o);
        }
    }

    public OrderRecord GetOrder(string userVKId, int orderId)
    {
        lock (_lock)
        {
            var o = _orders.FindLast(f => f.UserVKId == userVKId && f.OrderId == orderId);
            return o == null ? null : Copy(o);
        }
    }

    public bool PickOrder(int id)
    {
        lock (_lock)
        {
            var o = _orders.Find(f => f.Id == id);
            if (o != null)
                o.IsPicked = true;
            return o != null;
        }
    }

    static OrderRecord Copy(OrderRecord o) => new()
    {
        Id = o.Id, ItemId = o.ItemId, OrderId = o.OrderId, UserVKId = o.UserVKId, Status = o.Status, Date = o.Date, IsPicked = o.IsPicked
    };
}
